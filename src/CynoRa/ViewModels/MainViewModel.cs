/*
 * Drives the launcher's main window: it holds the update, play, server-status and admin-session
 * state that the window binds to, and it routes commands to the update flow, the game launcher and
 * the modal child view models. The constructor wires child view models and service events, starts
 * server monitoring and can start an update. Status events, update progress and game exits arrive
 * on other threads and are marshalled to the WPF dispatcher before they touch bound properties. An
 * admin unlock keeps a private copy of login-server bytes, writes them to Patch/loginserver.txt
 * and again just before each launch. Profile changes, game exit and Dispose clear that session,
 * and the public preset file is copied back where requested.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using System.Linq;

using CynoRa.Core;
using CynoRa.Core.Interfaces;
using CynoRa.Core.Security;
using CynoRa.ViewModels.Common;

namespace CynoRa.ViewModels;

public sealed partial class MainViewModel : ViewModelBase, IDisposable
{
    private readonly LauncherConfig _config;
    private readonly IEnvironmentManager _envManager;
    private readonly IServerStatusService _serverStatusService;
    private readonly IGameProcessLauncher _processLauncher;
    private readonly IRegisterService _registerService;
    private readonly ISelfUpdater _selfUpdater;
    private readonly DownloadAccess? _downloadAccess;
    /// <summary>
    /// Awaitable login check; when no delegate is passed, the constructor supplies one that always
    /// returns true.
    /// </summary>
    private readonly Func<CancellationToken, Task<bool>> _ensureLogin;
    /// <summary>
    /// Validated once in the constructor, so a profile or config change later does not move the
    /// install folder for this instance.
    /// </summary>
    private readonly string _installRoot;
    private readonly Func<IUpdateService>? _updateServiceFactory;


    public string ToastMessage { get => _toastMessage; set => SetProperty(ref _toastMessage, value); }
    public bool IsToastVisible { get => _isToastVisible; set => SetProperty(ref _isToastVisible, value); }

    /// <summary>
    /// Single-slot semaphore (initial count 1), so at most one holder at a time.
    /// </summary>
    private readonly SemaphoreSlim _updateSerial = new(1);
    string _statusText = "Đang kiểm tra bản cập nhật...";
    string _subStatusText = "";
    string _downloadSpeedText = "";
    string _versionStatusText = "";
    double _progressValue;
    bool _isProgressIndeterminate = true;
    bool _canPlay;
    bool _isUpdating;
    bool _isUpdateAvailable;
    bool _isChecking;
    string _serverPingText = "Đang đo ping...";
    bool _isServerOnline;
    string _activeProfileName = "";
    bool _isRegisterModalOpen;
    bool _isSettingsModalOpen;
    bool _isAdminUnlockModalOpen;
    bool _isAdminServerUnlocked;
    /// <summary>
    /// Private copy owned by this instance; it is zeroed before being replaced or dropped, and it
    /// is used only when at least 96 bytes long.
    /// </summary>
    byte[]? _adminLoginServerBytes;
    string? _adminStagingToken;
    /// <summary>
    /// Set only by the staging-update request handler just before starting an update;
    /// ClearAdminUnlock resets it.
    /// </summary>
    bool _useStagingFeedOnce;
    string _adminSessionBadgeText = "";
    string _toastMessage = "";
    bool _isToastVisible;
    /// <summary>
    /// Non-null means the current client is known to be ready to launch; OnPlayAsync refuses to
    /// start the game without it, and every path that offers or forces an update sets it back to
    /// null.
    /// </summary>
    ReleaseManifest? _currentManifest;
    CancellationTokenSource? _updateCts;
    // Cảnh báo nếu preset máy chủ đăng nhập bị thiếu/lỗi — game KHÔNG bị chặn vào,
    // người chơi vẫn có thể chọn tiếp tục.
    private string? _loginServerWarning;
    // Nếu game thoát trong vòng ngưỡng này mà mã thoát != 0, coi là crash KHÔNG do
    // người chơi tự đóng (ví dụ file client bị thiếu/hỏng) → báo để người dùng đồng
    // bộ lại qua "Kiểm tra tập tin".
    private static readonly TimeSpan CrashLikelyThreshold = TimeSpan.FromSeconds(5);

    public string StatusText { get => _statusText; set => SetProperty(ref _statusText, value); }
    public string SubStatusText { get => _subStatusText; set => SetProperty(ref _subStatusText, value); }
    public string DownloadSpeedText { get => _downloadSpeedText; set => SetProperty(ref _downloadSpeedText, value); }
    public string VersionStatusText { get => _versionStatusText; set => SetProperty(ref _versionStatusText, value); }
    public double ProgressValue { get => _progressValue; set => SetProperty(ref _progressValue, value); }
    public bool IsProgressIndeterminate { get => _isProgressIndeterminate; set => SetProperty(ref _isProgressIndeterminate, value); }
    public bool CanPlay
    {
        get => _canPlay;
        // The play command's CanExecute reads this flag, so the button must be re-queried whenever
        // it changes.
        set { if (SetProperty(ref _canPlay, value)) PlayCommand?.RaiseCanExecuteChanged(); }
    }
    public bool IsUpdating
    {
        get => _isUpdating;
        set { if (SetProperty(ref _isUpdating, value)) RaisePlayButtonChanged(); }
    }
    public bool IsUpdateAvailable
    {
        get => _isUpdateAvailable;
        // Private setter: only the update flow in this class decides that an update is pending,
        // and the change also swaps the play button caption.
        private set { if (SetProperty(ref _isUpdateAvailable, value)) RaisePlayButtonChanged(); }
    }
    private bool IsChecking
    {
        get => _isChecking;
        set { if (SetProperty(ref _isChecking, value)) RaisePlayButtonChanged(); }
    }
    /// <summary>
    /// Example: IsUpdating true with IsChecking false shows PlayBusy, and when idle an available
    /// update shows PlayUpdate instead of PlayStart; the texts come from NewsBoard.Home, so a
    /// NewsBoard UI change must re-raise these.
    /// </summary>
    public string PlayButtonTitle
        => IsUpdating ? (IsChecking ? NewsBoard.Home.PlayChecking : NewsBoard.Home.PlayBusy) : (IsUpdateAvailable ? NewsBoard.Home.PlayUpdate : NewsBoard.Home.PlayStart);
    public string PlayButtonSubtitle
        => IsUpdating ? NewsBoard.Home.PlayBusySub : (IsUpdateAvailable ? NewsBoard.Home.PlayUpdateSub : NewsBoard.Home.PlayStartSub);
    /// <summary>
    /// Titles are computed properties with no backing field, so every flag they read calls this to
    /// notify the view and refresh the command state.
    /// </summary>
    private void RaisePlayButtonChanged()
    {
        OnPropertyChanged(nameof(PlayButtonTitle));
        OnPropertyChanged(nameof(PlayButtonSubtitle));
        PlayCommand?.RaiseCanExecuteChanged();
    }
    public string ServerPingText { get => _serverPingText; set => SetProperty(ref _serverPingText, value); }
    public bool IsServerOnline { get => _isServerOnline; set => SetProperty(ref _isServerOnline, value); }
    public string ActiveProfileName { get => _activeProfileName; set => SetProperty(ref _activeProfileName, value); }

    public NewsBoardViewModel NewsBoard { get; }
    public bool IsRegisterModalOpen { get => _isRegisterModalOpen; set => SetProperty(ref _isRegisterModalOpen, value); }
    public bool IsSettingsModalOpen { get => _isSettingsModalOpen; set => SetProperty(ref _isSettingsModalOpen, value); }
    public bool IsAdminUnlockModalOpen { get => _isAdminUnlockModalOpen; set => SetProperty(ref _isAdminUnlockModalOpen, value); }
    public bool IsAdminServerUnlocked { get => _isAdminServerUnlocked; private set => SetProperty(ref _isAdminServerUnlocked, value); }
    public string AdminSessionBadgeText { get => _adminSessionBadgeText; private set => SetProperty(ref _adminSessionBadgeText, value); }
    public RegisterViewModel RegisterVm { get; }
    public SettingsViewModel SettingsVm { get; }
    public AdminUnlockViewModel AdminUnlockVm { get; }

    public AsyncRelayCommand PlayCommand { get; }
    /// <summary>
    /// False when no DownloadAccess was supplied, which also keeps DownloadLoginCommand disabled.
    /// </summary>
    public bool DownloadLoginEnabled => _downloadAccess?.LoginEnabled == true;
    public AsyncRelayCommand DownloadLoginCommand { get; }
    public RelayCommand OpenRegisterCommand { get; }
    public RelayCommand OpenSettingsCommand { get; }
    public RelayCommand OpenAdminUnlockCommand { get; }
    public RelayCommand CloseModalsCommand { get; }

    public event EventHandler? RequestHide;
    public event EventHandler? RequestShow;

    public MainViewModel(
        LauncherConfig config,
        IEnvironmentManager envManager,
        IServerStatusService serverStatusService,
        IGameProcessLauncher processLauncher,
        IRegisterService registerService,
        ISelfUpdater selfUpdater,
        Func<IUpdateService>? updateServiceFactory = null,
        bool startAutomatically = true,
        DownloadAccess? downloadAccess = null,
        Func<CancellationToken, Task<bool>>? ensureLogin = null,
        Func<INewsSource>? newsSource = null,
        Action<Uri>? openLink = null,
        IAdminServerUnlockService? adminUnlockService = null)
    {
        _config = config;
        _envManager = envManager;
        _serverStatusService = serverStatusService;
        _processLauncher = processLauncher;
        _registerService = registerService;
        _selfUpdater = selfUpdater;
        _downloadAccess = downloadAccess;
        // Callers that pass no login delegate get a check that succeeds at once.
        _ensureLogin = ensureLogin ?? (_ => Task.FromResult(true));
        // A null InstallRoot in config falls back to the default path, and both go through
        // Validate before any file path is built from them.
        _installRoot = InstallRootPolicy.Validate(_config.InstallRoot ?? InstallRootPolicy.DefaultPath);
        _updateServiceFactory = updateServiceFactory;
        ActiveProfileName = _envManager.ActiveProfile.DisplayName;

        // MenuAction is looked up at the time a menu item is used, so it can return commands
        // assigned later in this constructor.
        NewsBoard = new NewsBoardViewModel(
            newsSource ?? DefaultNewsSource,
            openLink,
            MenuAction);
        // Play button captions come from NewsBoard text, so a board change must refresh them.
        NewsBoard.UiChanged += (_, _) => RaisePlayButtonChanged();

        RegisterVm = new RegisterViewModel(_registerService);
        RegisterVm.RequestClose += (_, _) => IsRegisterModalOpen = false;
        // Settings can start a full update and show toasts through this view model, rather than
        // owning an update flow of its own.
        SettingsVm = new SettingsViewModel(_envManager, _config, StartUpdateAsync, ShowToast);
        SettingsVm.RequestClose += (_, _) => IsSettingsModalOpen = false;
        IAdminServerUnlockService unlockSvc = adminUnlockService
            ?? new AdminServerUnlockClient(
                () => _downloadAccess?.For(_config.BaseUrl).CreateClient() ?? UpdateEndpoint.CreateClient(),
                () => _config.ApiBaseUrl,
                true);
        AdminUnlockVm = new AdminUnlockViewModel(unlockSvc);
        AdminUnlockVm.RequestClose += (_, _) => IsAdminUnlockModalOpen = false;
        AdminUnlockVm.Unlocked += (_, res) => ApplyAdminUnlock(res);
        AdminUnlockVm.Locked += (_, _) => ClearAdminUnlock(restorePublicFile: true, notifyToast: true);
        // A staging update starts only with a non-blank staging token, no update running and no
        // game process; the one-shot flag is raised just before the run begins.
        AdminUnlockVm.RequestStagingUpdate += (_, _) =>
        {
            if (!string.IsNullOrWhiteSpace(_adminStagingToken) && !IsUpdating && !_processLauncher.IsRunning)
            {
                _useStagingFeedOnce = true;
                _ = StartUpdateAsync();
            }
        };

        // Play stays enabled when an update is pending, because OnPlayAsync turns that click into
        // an update rather than a launch.
        PlayCommand = new AsyncRelayCommand(OnPlayAsync, () =>
            (CanPlay || IsUpdateAvailable) && !IsUpdating && !_processLauncher.IsRunning);
        DownloadLoginCommand = new AsyncRelayCommand(async () =>
        {
            // Forget is called on the access for the config BaseUrl before the update is started.
            _downloadAccess?.For(_config.BaseUrl).Forget();
            await StartUpdateAsync();
        }, () => DownloadLoginEnabled && !IsUpdating && !_processLauncher.IsRunning);
        OpenRegisterCommand = new RelayCommand(() => IsRegisterModalOpen = true);
        OpenSettingsCommand = new RelayCommand(() => IsSettingsModalOpen = true);
        OpenAdminUnlockCommand = new RelayCommand(() =>
        {
            if (_processLauncher.IsRunning) return;
            IsRegisterModalOpen = false;
            IsSettingsModalOpen = false;
            IsAdminUnlockModalOpen = true;
        });
        CloseModalsCommand = new RelayCommand(() =>
        {
            IsRegisterModalOpen = false;
            IsSettingsModalOpen = false;
            IsAdminUnlockModalOpen = false;
        });

        // Runs after all commands exist, so anything the board resolves through MenuAction during
        // initialization finds them assigned.
        NewsBoard.Initialize();
        _serverStatusService.StatusChanged += OnServerStatusChanged;
        _envManager.ActiveProfileChanged += OnActiveProfileChanged;
        _processLauncher.GameExited += OnGameExited;
        // Polls the configured host every 5 seconds; OnActiveProfileChanged restarts this with the
        // new profile's host and port.
        _serverStatusService.StartMonitoring(_config.ServerHost, _config.ServerPort, TimeSpan.FromSeconds(5));

        // Fire-and-forget; tests or callers that pass false must start the flow themselves.
        if (startAutomatically)
            _ = StartUpdateAsync();
    }

    /// <summary>
    /// Maps news-board action strings to existing commands; any other string yields null.
    /// </summary>
    private ICommand? MenuAction(string action) => action switch
    {
        "register" => OpenRegisterCommand,
        "check-update" => SettingsVm.VerifyFilesCommand,
        _ => null,
    };

    /// <summary>
    /// Without DownloadAccess there is no news source, so the board gets null; otherwise news is
    /// cached under LocalApplicationData/CynoRa/cache.
    /// </summary>
    private INewsSource? DefaultNewsSource()
    {
        if (_downloadAccess is null) return null;
        string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                        "CynoRa", "cache");
        return new HttpNewsSource(_downloadAccess.For(_config.BaseUrl).CreateClient(), _config.BaseUrl, cacheDir);
    }

    public Task LoadNewsAsync(CancellationToken ct = default) => NewsBoard.LoadAsync(ct);

    /// <summary>
    /// Async void so callers need not await; each call shows its message for 3.5 seconds.
    /// </summary>
    public async void ShowToast(string message)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            ToastMessage = message;
            IsToastVisible = true;
        });

        try { await Task.Delay(3500); } catch { }

        Application.Current?.Dispatcher.Invoke(() =>
        {
            // Hides only if no different toast replaced this one: toast A at 0 s and B at 1 s
            // means A's timer at 3.5 s sees B and leaves it, and B hides itself at 4.5 s.
            if (ToastMessage == message)
            {
                IsToastVisible = false;
            }
        });
    }

    /// <summary>
    /// Drops the ready state so Play is disabled, then reruns the update flow unless one is already
    /// in progress.
    /// </summary>
    public void NotifyDownloadAuthenticationRequired()
    {
        CanPlay = false;
        _currentManifest = null;
        if (!IsUpdating)
            _ = StartUpdateAsync();
    }

    /// <summary>
    /// Handles a switch to another environment profile by resetting update, news and server-status
    /// state.
    /// </summary>
    private void OnActiveProfileChanged(object? sender, Core.Models.EnvironmentProfile e)
    {
        // Đổi môi trường = đổi danh tính phiên — token admin của môi trường cũ
        // không được sống tiếp sang môi trường mới, nên xoá đồng bộ ngay tại đây.
        ClearAdminUnlock(restorePublicFile: false);
        ActiveProfileName = e.DisplayName;
        // Cancels any running update for the old profile before state is reset, so its results are
        // not shown under the new profile.
        _updateCts?.Cancel();
        CanPlay = false;
        IsUpdateAvailable = false;
        _currentManifest = null;
        NewsBoard.Reset();
        _ = LoadNewsAsync();
        // Monitoring switches to the new profile's host and port, unlike the constructor which
        // used the config values.
        _serverStatusService.StartMonitoring(e.ServerHost, e.ServerPort, TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Clears the admin session first, restoring the public preset, so the next launch uses public
    /// settings unless the user unlocks again.
    /// </summary>
    private void OnGameExited(object? sender, GameProcessExitedEventArgs e)
    {
        ClearAdminUnlock(restorePublicFile: true);
        Application.Current?.Dispatcher.Invoke(() =>
        {
            RequestShow?.Invoke(this, EventArgs.Empty);
            // Example: exit code -1 after 2.3 s shows the warning; exit code 0 after 1 s, or code
            // 1 after 10 s, does not.
            if (e.ExitCode != 0 && e.RanFor < CrashLikelyThreshold)
            {
                MessageBox.Show(
                    $"Game.exe đã thoát bất thường chỉ sau {e.RanFor.TotalSeconds:F1} giây (mã lỗi {e.ExitCode}), không phải do bạn tự thoát.\n\n" +
                    "Nguyên nhân thường gặp: bản client bị thiếu/hỏng file (ví dụ lần cập nhật trước bị lỗi mạng giữa chừng nhưng launcher vẫn cho vào game). " +
                    "Hãy vào Cài Đặt và bấm KIỂM TRA TẬP TIN để launcher tải lại đúng những file bị thiếu/sai, rồi thử lại.",
                    $"Game thoát bất thường", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Only a check, not a download, so a pending update is offered again without starting
            // it.
            _ = CheckForUpdateAsync();
            _ = LoadNewsAsync();
        });
    }

    /// <summary>
    /// Server status updates arrive from the monitor; UI fields are only changed on the dispatcher.
    /// </summary>
    private void OnServerStatusChanged(object? sender, ServerStatusInfo e)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            IsServerOnline = e.IsOnline;
            ServerPingText = e.Message;
            // Enables play only when the server is online, no update runs, a manifest was loaded
            // and the launch executable exists on disk; status going offline never clears CanPlay
            // here.
            if (e.IsOnline && !CanPlay && !_isUpdating && _currentManifest is not null && LocalLaunchExeExists())
            {
                CanPlay = true;
                StatusText = $"Máy chủ {_envManager.ActiveProfile.DisplayName} trực tuyến!";
                SubStatusText = "Bản client đã sẵn sàng — Bạn có thể nhấn VÀO GAME để tham gia";
                ProgressValue = 100;
                IsProgressIndeterminate = false;
            }
        });
    }

    public Task StartUpdateAsync() => RunUpdateFlowAsync(checkOnly: false);
    public Task CheckForUpdateAsync() => RunUpdateFlowAsync(checkOnly: true);

    /// <summary>
    /// Updates the UI for a pending update: shows the new changelog, disables play and forgets the
    /// previous manifest, so the client is treated as not ready until the update finishes.
    /// </summary>
    private void ShowUpdateAvailable(UpdateCheckResult check, string? launcherNotice)
    {
        NewsBoard.SetReleaseNotes(check.Manifest.Changelog);
        IsUpdateAvailable = true;
        CanPlay = false;
        _currentManifest = null;
        StatusText = $"Có bản cập nhật {check.Manifest.Version}";
        // A null installed version means no complete install was found, so the text asks for a
        // first download instead of showing an old-to-new version pair.
        SubStatusText = check.InstalledVersion is null
            ? "Chưa cài game hoặc bản cài chưa hoàn tất. Nhấn CẬP NHẬT để tải."
            : $"Bản hiện tại {check.InstalledVersion} → {check.Manifest.Version}. Nhấn CẬP NHẬT để cập nhật.";
        if (launcherNotice is not null)
            SubStatusText += "\n⚠ " + launcherNotice;
        DownloadSpeedText = "";
        ProgressValue = 0;
        IsProgressIndeterminate = false;
    }

    /// <summary>
    /// Maps progress phases from the update service to status texts; unknown phase names only clear
    /// the indeterminate state.
    /// </summary>
    private void ReportProgress(UpdateProgress p) => Application.Current?.Dispatcher.Invoke(() =>
    {
        IsProgressIndeterminate = false;
        if (p.Phase == "checking manifest")
        {
            StatusText = "Đang kiểm tra danh sách file từ máy chủ...";
            SubStatusText = "";
            DownloadSpeedText = "";
            return;
        }
        if (p.Phase == "verifying")
        {
            if (p.BytesTotal > 0)
                ProgressValue = Math.Clamp(p.BytesDone * 100.0 / p.BytesTotal, 0, 100);
            StatusText = $"Đang kiểm tra file game trên máy ({p.FilesDone}/{p.FilesTotal})...";
            SubStatusText = "Chỉ đọc file trên máy để so khớp, chưa tải gì.";
            DownloadSpeedText = "";
            return;
        }
        if (p.Phase == "space checked")
        {
            StatusText = "Đã kiểm tra dung lượng cài đặt";
            // Bytes shown in GiB with two decimals: a BytesTotal of 5_368_709_120 prints as 5.00
            // GiB; in this phase BytesDone carries the extra temporary space.
            SubStatusText = $"Bản game: {p.BytesTotal / 1_073_741_824.0:F2} GiB; dung lượng tạm cần thêm: {p.BytesDone / 1_073_741_824.0:F2} GiB";
            return;
        }
        if (p.Phase == "downloading")
        {
            if (p.BytesTotal > 0)
            {
                // Example: 250 MiB done of 1000 MiB gives 25, and the texts read 250.0 MB / 1000.0
                // MB.
                double pct = p.BytesDone * 100.0 / p.BytesTotal;
                ProgressValue = Math.Clamp(pct, 0, 100);
                string doneMB  = (p.BytesDone  / 1_048_576.0).ToString("F1");
                string totalMB = (p.BytesTotal / 1_048_576.0).ToString("F1");
                StatusText = string.IsNullOrEmpty(p.CurrentFile)
                    ? $"Đang tải ({p.FilesDone}/{p.FilesTotal} file)..."
                    : $"Đang tải: {Path.GetFileName(p.CurrentFile)}";
                SubStatusText = $"{doneMB} MB / {totalMB} MB ({p.FilesDone}/{p.FilesTotal} tệp)";
                DownloadSpeedText = p.SpeedMBps > 0 ? $"{p.SpeedMBps:F1} MB/s" : "";
            }
            else
            {
                // A downloading phase with no byte total shows a local-check message instead of a
                // percentage.
                StatusText = "Đang kiểm tra file cục bộ...";
                SubStatusText = "";
                DownloadSpeedText = "";
            }
            return;
        }
        if (p.Phase == "cleaning up")
        {
            StatusText = "Đang dọn dẹp các tệp tạm...";
            SubStatusText = "";
            DownloadSpeedText = "";
            return;
        }
    });

    /// <summary>
    /// The primary button doubles as the update button: with an update pending it starts the update
    /// and never launches the game.
    /// </summary>
    private async Task OnPlayAsync()
    {
        if (IsUpdateAvailable)
        {
            if (!IsUpdating && !_processLauncher.IsRunning)
                await StartUpdateAsync();    // nút chính là CẬP NHẬT: bấm là tải ngay
            return;
        }
        if (!CanPlay || IsUpdating || _currentManifest is null || _processLauncher.IsRunning) return;

        // The manifest's launch fields take precedence; any that are null fall back to the config
        // values.
        string launchExe  = _currentManifest?.LaunchExe  ?? _config.LaunchExe;
        string launchArgs = _currentManifest?.LaunchArgs ?? _config.LaunchArgs;
        string launchCwd  = _currentManifest?.LaunchCwd  ?? _config.LaunchCwd;

        // A login-server warning does not block the game; only an explicit Yes continues.
        if (_loginServerWarning is not null)
        {
            var go = MessageBox.Show(
                $"{_loginServerWarning}\n\n" +
                $"Game có thể vẫn kết nối vào máy chủ cũ thay vì " +
                $"'{_envManager.ActiveProfile.DisplayName}'.\n" +
                $"Vẫn tiếp tục vào game?",
                $"Cảnh báo máy chủ đăng nhập",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (go != MessageBoxResult.Yes) return;
        }

        try
        {
            // Ghi lại loginserver admin đã xác minh ngay trước khi khởi động game.
            // Rewrites the admin file right before launch, so the unlocked list is in place even
            // if something replaced it after the unlock.
            if (_adminLoginServerBytes is { Length: >= 96 })
                WriteAdminLoginServerToPatch(_adminLoginServerBytes);
            _processLauncher.Launch(_installRoot, launchExe, launchArgs, launchCwd);
            // Play is disabled once the process starts; OnGameExited triggers a new check that can
            // re-enable it.
            CanPlay = false;
            // The short delay lets the game start before the launcher window is hidden.
            await Task.Delay(500);
            RequestHide?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // A failed launch is recorded and reported; CanPlay stays as it was, so the user can
            // retry.
            StartupDiagnostics.Current.Failure("game-launch-failed", ex);
            MessageBox.Show($"Không thể khởi động game:\n{ex.Message}", "Lỗi khởi động",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Checks that the launch executable exists under the install root.
    /// </summary>
    private bool LocalLaunchExeExists()
    {
        string launchExe = _currentManifest?.LaunchExe ?? _config.LaunchExe;
        // Manifest paths use '/', so "bin/Game.exe" becomes installRoot\bin\Game.exe on Windows.
        string exe = Path.Combine(_installRoot, launchExe.Replace('/', Path.DirectorySeparatorChar));
        return File.Exists(exe);
    }

    /// <summary>
    /// Three results: the recorded version, an unknown version when only the executable exists, or
    /// not installed; a corrupt record shows "--" instead of throwing.
    /// </summary>
    private string ReadInstalledVersionText()
    {
        try
        {
            string? version = LocalFileSync.ReadInstalled(_installRoot)?.Version;
            if (version is not null)
                return $"Version hiện tại: {version}";
            return LocalLaunchExeExists() ? "Version hiện tại: chưa xác định" : "Chưa cài đặt";
        }
        catch (Exception ex) when (ex is InvalidDataException or JsonException)
        {
            return "Version hiện tại: --";
        }
    }

    /// <summary>
    /// Points the client at the active or given profile: it chooses which login-server file becomes
    /// Patch/loginserver.txt and writes the server address into AxpUpdate.ini; problems become a
    /// warning rather than an exception.
    /// </summary>
    private void EnsureLoginServerForActiveProfile(Core.Models.EnvironmentProfile? profile = null)
    {
        // Reset first, so a warning from an earlier profile never carries over.
        _loginServerWarning = null;
        try
        {
            var env = profile ?? _envManager.ActiveProfile;
            var patchDir = PathSecurity.GetSafeFullPath(_installRoot, "Patch");
            var liveLoginServer = PathSecurity.GetSafeFullPath(_installRoot, "Patch/loginserver.txt");
            bool isVps = env.Id == "vps" ||
                         (!env.ServerHost.Contains("127.0.0.1") && !env.ServerHost.Equals("localhost", StringComparison.OrdinalIgnoreCase));
            string presetName = isVps ? "loginserver.vps.txt" : "loginserver.local.txt";
            string presetPath = PathSecurity.GetSafeFullPath(_installRoot, "Patch/" + presetName);

            // An unlocked admin list takes priority over either public preset.
            if (_adminLoginServerBytes is { Length: >= 96 })
            {
                // Đã mở khóa admin: ghi lại loginserver admin thay cho preset công khai.
                WriteAdminLoginServerToPatch(_adminLoginServerBytes);
            }
            else if (File.Exists(presetPath))
            {
                File.Copy(presetPath, liveLoginServer, overwrite: true);
                // A size mismatch after the copy is reported as a warning instead of being
                // retried.
                if (new FileInfo(liveLoginServer).Length != new FileInfo(presetPath).Length)
                    _loginServerWarning = $"Sao chép danh sách máy chủ đăng nhập thất bại ('{Path.GetFileName(liveLoginServer)}' không khớp kích thước preset).";
            }
            else
            {
                // The warning text depends on whether a manifest file list was loaded and whether
                // it lists the preset, to separate an incomplete list, a local write problem and a
                // release without the preset.
                bool manifestLoaded = (_currentManifest?.Files.Count ?? 0) > 0;
                bool presetPublished = manifestLoaded &&
                    _currentManifest!.Files.Any(f => string.Equals(f.Path, "Patch/" + presetName, StringComparison.OrdinalIgnoreCase));
                _loginServerWarning = !manifestLoaded
                    ? $"Thiếu file preset máy chủ đăng nhập cho môi trường '{env.DisplayName}' ('{presetName}'). " +
                      $"CHƯA XÁC ĐỊNH được nguyên nhân vì lần cập nhật gần nhất không lấy được danh sách file đầy đủ từ server " +
                      $"(xem dòng trạng thái ở màn hình chính để biết lý do cụ thể) — có thể chỉ là lỗi mạng tạm thời khi tải, không hẳn là bản publish thiếu file. Đợi mạng ổn định rồi bấm KIỂM TRA TẬP TIN lại trước khi nghi ngờ bản publish."
                    : presetPublished
                        ? $"Thiếu file preset máy chủ đăng nhập cho môi trường '{env.DisplayName}' ('{presetName}' không tồn tại trong {patchDir}) dù bản phát hành hiện tại có liệt kê file này. Hãy thử bấm KIỂM TRA TẬP TIN lại — nếu vẫn thiếu, đây là lỗi tải/ghi file cục bộ."
                        : $"Bản phát hành đang publish trên máy chủ cập nhật của môi trường '{env.DisplayName}' KHÔNG có file preset '{presetName}'. " +
                          $"Đây là lỗi ở bản đã publish, không phải máy này — chạy lại stage.py chỉ sửa release-staging/ trên máy dev và KHÔNG khắc phục được. " +
                          $"Cần chạy lại tools/release/stage.py + build_manifest.py rồi publish.py và publish lại đúng lên máy chủ cập nhật (BaseUrl) của môi trường này.";
            }

            // Ghi IP/cổng máy chủ game vào AxpUpdate.ini.
            string axpPath = PathSecurity.GetSafeFullPath(_installRoot, "AxpUpdate.ini");
            if (File.Exists(axpPath))
            {
                // Đọc/ghi bằng Latin1 để giữ nguyên từng byte của tệp.
                string axp = File.ReadAllText(axpPath, System.Text.Encoding.Latin1);
                // The same remote/local rule as above gives the role label in Area0.
                string role = isVps ? "VPS" : "Local";
                var values = new Dictionary<string, string>
                {
                    ["ServerIP"] = env.ServerHost,
                    ["ServerPort"] = env.ServerPort.ToString(),
                    ["Area0"] = $"{role}|{env.ServerHost}|{env.ServerPort}|10"
                };
                foreach (var (key, value) in values)
                {
                    // Non-ASCII or control characters are rejected before writing, since Latin1
                    // cannot round-trip them and a line break would add extra keys.
                    if (value.Any(c => c > 127 || char.IsControl(c)))
                        throw new InvalidDataException("Địa chỉ máy chủ không hợp lệ.");
                    // Case-insensitive and per line: only keys already present are replaced, so a
                    // key missing from the file is never added.
                    axp = System.Text.RegularExpressions.Regex.Replace(
                        axp, $@"(?im)^{key}=[^\r\n]*", _ => $"{key}={value}");
                }
                File.WriteAllText(axpPath, axp, System.Text.Encoding.Latin1);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including an invalid address, replaces earlier warnings with this
            // message.
            _loginServerWarning = $"Lỗi khi cập nhật máy chủ đăng nhập: {ex.Message}";
        }
        // The warning also shows on the main screen, not only in the play confirmation.
        if (_loginServerWarning is not null)
            SubStatusText = _loginServerWarning;
    }

    private void WriteAdminLoginServerToPatch(byte[] data)
    {
        // Creates Patch first, so the temp-file write works on a fresh install.
        Directory.CreateDirectory(PathSecurity.GetSafeFullPath(_installRoot, "Patch"));
        string livePath = PathSecurity.GetSafeFullPath(_installRoot, "Patch/loginserver.txt");
        // Ghi qua tệp tạm rồi Move để client không thấy dữ liệu ghi dở.
        string tmp = livePath + ".adm.tmp";
        File.WriteAllBytes(tmp, data);
        File.Move(tmp, livePath, overwrite: true);
    }

    /// <summary>
    /// Takes ownership of the unlocked login-server bytes and switches the launcher into the admin
    /// session; results under 96 bytes are ignored.
    /// </summary>
    private void ApplyAdminUnlock(AdminUnlockResult res)
    {
        var bytes = res.LoginServerBytes;
        if (bytes is null || bytes.Length < 96) return;
        try
        {
            // Zero mọi bản sao trước đó; nhận buffer mới rồi xóa transport.
            if (_adminLoginServerBytes is not null) Array.Clear(_adminLoginServerBytes);
            var owned = new byte[res.LoginServerBytes.Length];
            Buffer.BlockCopy(res.LoginServerBytes, 0, owned, 0, owned.Length);
            // The result's own array is zeroed too, so after this call the bytes live only in the
            // owned copy.
            Array.Clear(res.LoginServerBytes);
            // The file is written before the buffer is stored, so a failed write leaves no session
            // state pointing at unwritten data.
            WriteAdminLoginServerToPatch(owned);
            _adminLoginServerBytes = owned;
            _adminStagingToken = string.IsNullOrWhiteSpace(res.StagingToken) ? null : res.StagingToken;
            _loginServerWarning = null; /* Đã ghi loginserver admin, không cần cảnh báo của preset */
            IsAdminServerUnlocked = true;
            AdminSessionBadgeText = $"🔒 Admin ({res.Account})" + (res.StagingAvailable ? " · Có bản S1" : "");
            // The modal stays open only when a staging build is offered, letting the user request
            // the staging update from it.
            IsAdminUnlockModalOpen = res.StagingAvailable;
            // Falls back to a fixed label when the result lists no servers.
            string list = res.Servers?.Count > 0 ? string.Join(" + ", res.Servers) : "Server Quản Trị";
            ShowToast(res.StagingAvailable ? $"Đã mở khóa Admin: {list} (Có bản Client S1 {res.StagingVersion} để test!)" : $"Đã mở khóa chế độ Admin: {list} — Bấm VÀO GAME!");
        }
        catch (Exception ex)
        {
            // Any failure rolls back fully, including restoring the public preset file.
            ClearAdminUnlock(restorePublicFile: true);
            ShowToast($"Không thể áp dụng danh sách Admin: {ex.Message}");
        }
    }
    // Gọi đồng bộ khi đổi môi trường, thoát game hoặc đóng launcher để không còn
    // phiên admin nào sót lại.
    public void ClearAdminUnlock(bool restorePublicFile = true, bool notifyToast = false)
    {
        // Captured before clearing, because the later UI reset, file restore and toast run only
        // when a session actually existed.
        bool hadSession = _isAdminServerUnlocked || _adminLoginServerBytes is not null;
        // Zero & giải phóng danh sách admin trong bộ nhớ (best-effort).
        if (_adminLoginServerBytes is not null)
        {
            Array.Clear(_adminLoginServerBytes);
            _adminLoginServerBytes = null;
        }
        _adminStagingToken = null;
        _useStagingFeedOnce = false;
        if (hadSession)
        {
            try
            {
                var dispatcher = Application.Current?.Dispatcher;
                // During application shutdown the dispatcher can no longer run work, so the
                // backing fields are set directly without change notifications.
                if (dispatcher is not null && !dispatcher.HasShutdownStarted && !dispatcher.HasShutdownFinished)
                {
                    dispatcher.Invoke(() =>
                    {
                        IsAdminServerUnlocked = false;
                        AdminSessionBadgeText = "";
                        AdminUnlockVm.MarkLocked();
                    });
                }
                else
                {
                    _isAdminServerUnlocked = false;
                    _adminSessionBadgeText = "";
                }
            }
            catch
            {
                _isAdminServerUnlocked = false;
                _adminSessionBadgeText = "";
            }
        }
        // Restores only an existing preset; if it is missing the live file keeps the admin
        // content.
        if (restorePublicFile && hadSession)
        {
            try
            {
                var env = _envManager.ActiveProfile;
                bool isVps = env.Id == "vps" || (!env.ServerHost.Contains("127.0.0.1") && !env.ServerHost.Equals("localhost", StringComparison.OrdinalIgnoreCase));
                string presetName = isVps ? "loginserver.vps.txt" : "loginserver.local.txt";
                string presetPath = PathSecurity.GetSafeFullPath(_installRoot, "Patch/" + presetName);
                string livePath = PathSecurity.GetSafeFullPath(_installRoot, "Patch/loginserver.txt");
                if (File.Exists(presetPath))
                    File.Copy(presetPath, livePath, overwrite: true);
            }
            catch { }
        }
        if (notifyToast && hadSession)
            ShowToast("Đã khóa chế độ Admin và khôi phục danh sách máy chủ công khai.");
    }
    /// <summary>
    /// Ends the admin session and restores the public preset, then unsubscribes from service events
    /// before disposing the status service and cancelling any update.
    /// </summary>
    public void Dispose()
    {
        // Thoát / đóng launcher = khóa chế độ Admin — khôi phục preset công khai
        // cho lần mở sau.
        ClearAdminUnlock(restorePublicFile: true);
        _serverStatusService.StatusChanged -= OnServerStatusChanged;
        _envManager.ActiveProfileChanged -= OnActiveProfileChanged;
        _processLauncher.GameExited -= OnGameExited;
        _serverStatusService.Dispose();
        _updateCts?.Cancel();
    }
}
