/*
 * Registers a game account through IRegisterService and reports the outcome as a status message
 * with a matching colour. The command sets IsBusy, calls the service with a 15 second timeout, and
 * maps success, timeout, a missing register route and other errors to their own messages. After a
 * successful registration, if RememberAccount is set, the trimmed account name is written to a
 * per-user text file. The constructor reads that file back into the "last account" label. Only the
 * account name is written to disk, and both passwords are cleared after success.
 */
using System.IO;
using System.Net.Http;
using CynoRa.Core;
using CynoRa.Core.Interfaces;
using CynoRa.ViewModels.Common;

namespace CynoRa.ViewModels;

public sealed class RegisterViewModel : ViewModelBase
{
    private readonly IRegisterService _registerService;

    /// <summary>
    /// This is the per-user local application data folder, so each Windows user keeps their own
    /// remembered account.
    /// </summary>
    private static string SavedAccountPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "CynoRa",
        "account.txt");
    private string _account = "";
    private string _password = "";
    private string _superPassword = "";
    private string _statusMessage = "";
    private bool _isSuccess;
    private string _savedAccount = "";
    /// <summary>
    /// Defaults to on, so the account is remembered unless the player unticks it.
    /// </summary>
    private bool _rememberAccount = true;
    private bool _isBusy;

    public bool RememberAccount
    {
        get => _rememberAccount;
        set => SetProperty(ref _rememberAccount, value);
    }

    public string Account
    {
        get => _account;
        set => SetProperty(ref _account, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string SuperPassword
    {
        get => _superPassword;
        set => SetProperty(ref _superPassword, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            // SetProperty returns true only when the value actually changed, so the dependent
            // properties are raised only then.
            if (SetProperty(ref _statusMessage, value))
            {
                OnPropertyChanged(nameof(HasStatusMessage));
                OnPropertyChanged(nameof(StatusColor));
            }
        }
    }

    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(_statusMessage);

    /// <summary>
    /// One colour is used for success and another for every other state, including the in-progress
    /// message.
    /// </summary>
    public string StatusColor => _isSuccess ? "#06d6a0" : "#ffb703";

    public bool IsSuccess
    {
        get => _isSuccess;
        set
        {
            if (SetProperty(ref _isSuccess, value))
            {
                OnPropertyChanged(nameof(StatusColor));
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (SetProperty(ref _isBusy, value))
            {
                OnPropertyChanged(nameof(IsNotBusy));
            }
        }
    }
    public bool IsNotBusy => !_isBusy;

    public string SavedAccount
    {
        get => _savedAccount;
        set => SetProperty(ref _savedAccount, value);
    }

    public AsyncRelayCommand RegisterCommand { get; }
    public RelayCommand CloseCommand { get; }

    public event EventHandler? RequestClose;

    public RegisterViewModel(IRegisterService registerService)
    {
        _registerService = registerService;
        // Besides !IsBusy, AsyncRelayCommand blocks re-entry on its own while a registration is
        // running.
        RegisterCommand = new AsyncRelayCommand(
            OnRegisterAsync,
            () => !IsBusy);
        CloseCommand = new RelayCommand(() => RequestClose?.Invoke(this, EventArgs.Empty));

        LoadSavedAccount();
    }

    private void LoadSavedAccount()
    {
        try
        {
            if (File.Exists(SavedAccountPath))
            {
                // The text is trimmed, so a file holding only whitespace leaves the label empty.
                var existingAccount = File.ReadAllText(SavedAccountPath).Trim();
                if (!string.IsNullOrEmpty(existingAccount))
                {
                    SavedAccount = $"Tài khoản gần nhất: {existingAccount}";
                }
            }
        }
        catch { }
    }

    private void SaveAccount(string account)
    {
        try
        {
            // WriteAllText does not create missing folders, so the folder is created first. The
            // path always has a directory part.
            Directory.CreateDirectory(Path.GetDirectoryName(SavedAccountPath)!);
            File.WriteAllText(SavedAccountPath, account);
            // The label changes only after the write has succeeded.
            SavedAccount = $"Tài khoản gần nhất: {account}";
        }
        catch { }
    }

    private async Task OnRegisterAsync()
    {
        IsBusy = true;
        StatusMessage = "Đang gửi yêu cầu đăng ký lên máy chủ...";
        // The progress message starts in the non-success colour.
        IsSuccess = false;

        try
        {
            try
            {
                // Once the 15 s pass, the token cancels the call, which lands in the
                // OperationCanceledException handler. That handler also catches
                // TaskCanceledException, which derives from it.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                // Only the account is trimmed. Both passwords are sent exactly as typed.
                var result = await _registerService.RegisterAsync(Account.Trim(), Password, SuperPassword, qq: null, ct: cts.Token);

                IsSuccess = result.Success;
                StatusMessage = result.Message;

                // The passwords are kept on failure, so the player can correct them and retry
                // without retyping everything.
                if (result.Success)
                {
                    if (RememberAccount)
                    {
                        SaveAccount(Account.Trim());
                    }
                    Password = "";
                    SuperPassword = "";
                }
            }
            catch (OperationCanceledException)
            {
                IsSuccess = false;
                StatusMessage = "Máy chủ không phản hồi sau 15s. Hãy kiểm tra server game có đang chạy.";
            }
            catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Login-server without launcher-api: /api/register answers 404. Say so instead of
                // the raw "Response status code does not indicate success: 404 (Not Found)".
                IsSuccess = false;
                StatusMessage = "Máy chủ này chưa hỗ trợ đăng ký qua launcher (thiếu route /api/register). Hãy liên hệ quản trị viên hoặc thử lại ở môi trường khác trong Cài đặt.";
            }
            catch (Exception ex)
            {
                IsSuccess = false;
                StatusMessage = $"Lỗi kết nối máy chủ: {ex.Message}";
            }
        }
        finally
        {
            // This runs on every path, so the form is never left locked.
            IsBusy = false;
        }
    }
}
