/*
 * Drives the admin unlock panel. SubmitAsync sends the account and the password, which the panel
 * hands over only on submit, to IAdminServerUnlockService and shows the service's message. A
 * successful result is raised through Unlocked for the main view model, which owns the session.
 * Lock and staging update are only requests, raised as events; MarkLocked brings the panel back
 * to its locked state once the main view model has ended the session.
 */
using CynoRa.Core;
using CynoRa.ViewModels.Common;

namespace CynoRa.ViewModels;

public sealed class AdminUnlockViewModel : ViewModelBase
{
    private readonly IAdminServerUnlockService _unlockService;
    private string _account = "";
    private string _statusText = "";
    private bool _isBusy;
    private bool _isUnlocked;
    private bool _stagingAvailable;

    public string Account { get => _account; set => SetProperty(ref _account, value); }
    public string StatusText { get => _statusText; set => SetProperty(ref _statusText, value); }
    public bool IsBusy { get => _isBusy; private set => SetProperty(ref _isBusy, value); }
    public bool IsUnlocked { get => _isUnlocked; private set => SetProperty(ref _isUnlocked, value); }
    public bool StagingAvailable { get => _stagingAvailable; private set => SetProperty(ref _stagingAvailable, value); }

    public RelayCommand LockCommand { get; }
    public RelayCommand StagingUpdateCommand { get; }
    public RelayCommand CloseCommand { get; }

    public event EventHandler? RequestClose;
    public event EventHandler<AdminUnlockResult>? Unlocked;
    public event EventHandler? Locked;
    public event EventHandler? RequestStagingUpdate;

    public AdminUnlockViewModel(IAdminServerUnlockService unlockService)
    {
        _unlockService = unlockService;
        LockCommand = new RelayCommand(() => Locked?.Invoke(this, EventArgs.Empty), () => IsUnlocked && !IsBusy);
        StagingUpdateCommand = new RelayCommand(() =>
        {
            RequestStagingUpdate?.Invoke(this, EventArgs.Empty);
            // The update's progress shows on the home screen, behind this panel.
            RequestClose?.Invoke(this, EventArgs.Empty);
        }, () => IsUnlocked && StagingAvailable && !IsBusy);
        CloseCommand = new RelayCommand(() => RequestClose?.Invoke(this, EventArgs.Empty));
    }

    public async Task SubmitAsync(string password)
    {
        IsBusy = true;
        StatusText = "Đang xác thực với máy chủ...";
        try
        {
            var result = await _unlockService.UnlockAsync(Account, password, CancellationToken.None);
            StatusText = result.Message;
            if (result.Success)
            {
                IsUnlocked = true;
                StagingAvailable = result.StagingAvailable;
                // Raised last: the handler takes the login-server bytes and zeroes the result's copy.
                Unlocked?.Invoke(this, result);
            }
        }
        catch (Exception ex)
        {
            StatusText = $"Lỗi xác thực: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Called by the main view model whenever the admin session ends.
    /// </summary>
    public void MarkLocked()
    {
        IsUnlocked = false;
        StagingAvailable = false;
        StatusText = "Đã khóa chế độ Admin.";
    }
}
