/*
 * Holds the editable server-profile and install settings shown in the settings dialog. The
 * constructor copies the active profile's URLs, host and port, plus the install root and offline
 * flag from config, into editable fields. Choosing another profile overwrites those fields with
 * that profile's values. VerifyFilesCommand runs the injected update callback for a full file
 * check and reports only whether the check finished or threw. The actual result appears on the
 * home screen. ValidateGameInstallRoot turns a candidate folder into a full path and rejects
 * folders that InstallFolder.Inspect does not accept.
 */
using System.Collections.ObjectModel;
using System.IO;
using CynoRa.Core;
using CynoRa.Core.Interfaces;
using CynoRa.Core.Models;
using CynoRa.Core.Security;
using CynoRa.ViewModels.Common;

namespace CynoRa.ViewModels;

public sealed partial class SettingsViewModel : ViewModelBase
{
    private readonly IEnvironmentManager _envManager;
    private readonly LauncherConfig _config;
    private readonly Func<Task> _runUpdateCallback;
    private readonly Action<string>? _showToast;

    public ObservableCollection<EnvironmentProfile> Profiles { get; }

    private EnvironmentProfile? _selectedProfile;
    /// <summary>
    /// Selecting null changes only the selection and leaves the edited field values as they are.
    /// </summary>
    public EnvironmentProfile? SelectedProfile
    {
        get => _selectedProfile;
        set
        {
            if (SetProperty(ref _selectedProfile, value))
            {
                if (value != null)
                {
                    BaseUrl = value.BaseUrl;
                    ApiBaseUrl = value.ApiBaseUrl;
                    // A profile without a feed URL shows as an empty string, so the text box never
                    // binds to null.
                    LauncherFeedUrl = value.LauncherFeedUrl ?? "";
                    ServerHost = value.ServerHost;
                    ServerPort = value.ServerPort;
                }
            }
        }
    }

    private string _baseUrl = "";
    public string BaseUrl
    {
        get => _baseUrl;
        set => SetProperty(ref _baseUrl, value);
    }

    private string _apiBaseUrl = "";
    public string ApiBaseUrl
    {
        get => _apiBaseUrl;
        set => SetProperty(ref _apiBaseUrl, value);
    }

    private string _launcherFeedUrl = "";
    public string LauncherFeedUrl
    {
        get => _launcherFeedUrl;
        set => SetProperty(ref _launcherFeedUrl, value);
    }

    private string _serverHost = "";
    public string ServerHost
    {
        get => _serverHost;
        set => SetProperty(ref _serverHost, value);
    }

    private string _installRoot = "";
    public string InstallRoot
    {
        get => _installRoot;
        set => SetProperty(ref _installRoot, value);
    }

    /// <summary>
    /// The constructor always replaces this with the active profile's port.
    /// </summary>
    private int _serverPort = 5733;
    public int ServerPort
    {
        get => _serverPort;
        set => SetProperty(ref _serverPort, value);
    }

    private bool _allowOfflinePlay;
    public bool AllowOfflinePlay
    {
        get => _allowOfflinePlay;
        set => SetProperty(ref _allowOfflinePlay, value);
    }

    private string _statusMessage = "";
    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            if (SetProperty(ref _statusMessage, value))
            {
                OnPropertyChanged(nameof(HasStatusMessage));
            }
        }
    }

    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(_statusMessage);

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public RelayCommand SaveCommand { get; }
    public AsyncRelayCommand VerifyFilesCommand { get; }
    public RelayCommand CloseCommand { get; }

    public event EventHandler? RequestClose;

    public SettingsViewModel(IEnvironmentManager envManager, LauncherConfig config, Func<Task> runUpdateCallback, Action<string>? showToast = null)
    {
        _envManager = envManager;
        _config = config;
        _runUpdateCallback = runUpdateCallback;
        _showToast = showToast;

        // A snapshot of the manager's profiles taken at construction.
        Profiles = new ObservableCollection<EnvironmentProfile>(_envManager.Profiles);
        // Backing fields are set directly, so the SelectedProfile setter does not run and no
        // change notifications fire during construction.
        _selectedProfile = _envManager.ActiveProfile;
        _baseUrl = _selectedProfile.BaseUrl;
        _apiBaseUrl = _selectedProfile.ApiBaseUrl;
        _launcherFeedUrl = _selectedProfile.LauncherFeedUrl ?? "";
        _serverHost = _selectedProfile.ServerHost;
        _serverPort = _selectedProfile.ServerPort;
        // If config has no install root, the policy's default path is shown.
        _installRoot = _config.InstallRoot ?? InstallRootPolicy.DefaultPath;
        _allowOfflinePlay = _config.AllowOfflinePlay;

        SaveCommand = new RelayCommand(OnSave);
        // The !IsBusy check adds to AsyncRelayCommand's own guard against running twice at once.
        VerifyFilesCommand = new AsyncRelayCommand(OnVerifyFilesAsync, () => !IsBusy);
        CloseCommand = new RelayCommand(() => RequestClose?.Invoke(this, EventArgs.Empty));
    }

    private async Task OnVerifyFilesAsync()
    {
        IsBusy = true;
        StatusMessage = "Đang kiểm tra lại toàn bộ file client...";

        try
        {
            // Any exception from the callback becomes the status text, and IsBusy is cleared
            // either way.
            await _runUpdateCallback();
            StatusMessage = "Đã kết thúc kiểm tra. Xem kết quả ở màn hình chính.";
            // The scan's actual outcome is shown on the home screen; this dialog does not claim a verdict.
        }
        catch (Exception ex)
        {
            StatusMessage = $"Lỗi kiểm tra file: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static string ValidateGameInstallRoot(string? path)
    {
        // Validate yields the full path that Inspect then examines, and that same path is what
        // gets returned.
        var fullPath = InstallRootPolicy.Validate(path);
        var inspection = InstallFolder.Inspect(fullPath);
        if (!inspection.Accepted)
        {
            // The exception message is the inspection's problem text followed by a hint about
            // which folders are accepted.
            throw new InvalidDataException($"{inspection.Problem} Hãy chọn thư mục trống hoặc thư mục game WELNORO đã cài.");
        }
        return fullPath;
    }
}
