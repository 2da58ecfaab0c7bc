/*
 * Saves the settings panel. The install folder is checked first, so a rejected folder changes
 * nothing and its reason stays in the panel. The edited endpoints go into the selected profile,
 * which becomes the active one when it is not already; the install folder and the offline flag go
 * into the config, which is saved. The launcher keeps its install folder until it is opened again.
 */

namespace CynoRa.ViewModels;

public sealed partial class SettingsViewModel
{
    private void OnSave()
    {
        try
        {
            var installRoot = ValidateGameInstallRoot(InstallRoot);

            var profile = SelectedProfile ?? _envManager.ActiveProfile;
            profile.BaseUrl = BaseUrl.Trim();
            profile.ApiBaseUrl = ApiBaseUrl.Trim();
            // An empty feed URL is stored as none, so ApplyProfile derives it from BaseUrl.
            profile.LauncherFeedUrl = string.IsNullOrWhiteSpace(LauncherFeedUrl) ? null : LauncherFeedUrl.Trim();
            profile.ServerHost = ServerHost.Trim();
            profile.ServerPort = ServerPort;
            _envManager.UpdateProfile(profile);
            if (_envManager.ActiveProfile.Id != profile.Id)
                _envManager.SwitchProfile(profile.Id);

            bool movedInstall = !string.Equals(installRoot, _config.InstallRoot, StringComparison.OrdinalIgnoreCase);
            _config.InstallRoot = installRoot;
            _config.AllowOfflinePlay = AllowOfflinePlay;
            _config.SavePersistent();
            InstallRoot = installRoot;
            StatusMessage = "";

            _showToast?.Invoke(movedInstall
                ? "Đã lưu cài đặt. Thư mục cài đặt mới có hiệu lực khi mở lại launcher."
                : "Đã lưu cài đặt.");
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // A rejected folder, an unusable address or a failed write: nothing is closed.
            StatusMessage = ex.Message;
        }
    }
}
