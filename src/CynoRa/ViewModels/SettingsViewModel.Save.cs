/*
 * Saves the settings panel. The install folder and the endpoints are checked first, so a rejected
 * value changes nothing and its reason stays in the panel. The edited endpoints go into the
 * selected profile, which becomes the active one when it is not already; the install folder and
 * the offline flag go into the config, which is saved. The launcher keeps its install folder until
 * it is opened again.
 */
using CynoRa.Core;
using CynoRa.Core.Security;

namespace CynoRa.ViewModels;

public sealed partial class SettingsViewModel
{
    private void OnSave()
    {
        try
        {
            var installRoot = ValidateGameInstallRoot(InstallRoot);
            // An empty feed URL is stored as none, so ApplyProfile derives it from BaseUrl, on
            // BaseUrl's origin; the endpoints pass the start's rules before anything is written.
            var baseUrl = DownloadOrigin.Validate(BaseUrl.Trim()).OriginalString;
            var feedUrl = string.IsNullOrWhiteSpace(LauncherFeedUrl) ? null : LauncherFeedUrl.Trim();
            DownloadAccess.ValidateEndpoints(new LauncherConfig
                { BaseUrl = baseUrl, ApiBaseUrl = ApiBaseUrl.Trim(), LauncherFeedUrl = feedUrl ?? baseUrl });

            var profile = SelectedProfile ?? _envManager.ActiveProfile;
            profile.BaseUrl = baseUrl;
            profile.ApiBaseUrl = ApiBaseUrl.Trim();
            profile.LauncherFeedUrl = feedUrl;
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
