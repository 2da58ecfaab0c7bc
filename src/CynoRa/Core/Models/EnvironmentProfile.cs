/*
 * Describes a server environment: web base and API URLs for updates and services, plus the game
 * server's host and port, with two preset builders.
 */
namespace CynoRa.Core.Models;

public sealed class EnvironmentProfile
{
    public const string DefaultId = "local";

    /// <summary>
    /// A fresh local preset with the launcher feed filled in the way ApplyProfile fills it.
    /// </summary>
    public static EnvironmentProfile LocalDev
    {
        get
        {
            var profile = CreateLocalDev();
            profile.LauncherFeedUrl = profile.BaseUrl + "/launcher";
            return profile;
        }
    }

    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string BaseUrl { get; set; } = "";
    public string ApiBaseUrl { get; set; } = "";
    /// <summary>
    /// An unset profile points at the local machine on port 5733.
    /// </summary>
    public string ServerHost { get; set; } = "127.0.0.1";
    public int ServerPort { get; set; } = 5733;

    /// <summary>Velopack releases feed adapter base (HTTP host:port, no path). Empty = use update/ distribution.</summary>
    public string? LauncherFeedUrl { get; set; }

    /// <summary>
    /// API calls go to /api under the same localhost base that serves downloads.
    /// </summary>
    public static EnvironmentProfile CreateLocalDev()
    {
        return new EnvironmentProfile
        {
            Id = "local",
            DisplayName = "Máy Chủ Thử Nghiệm",
            BaseUrl = "http://localhost:8080",
            ApiBaseUrl = "http://localhost:8080/api",
            ServerHost = "127.0.0.1",
            ServerPort = 5733
        };
    }

    /// <summary>Preset cho VPS (HTTPS mặc định). Thay <paramref name="host"/> và <paramref name="updateDomain"/> cho đúng máy.</summary>
    public static EnvironmentProfile CreateVpsPreset(string host = "203.0.113.10", string updateDomain = "203.0.113.10.sslip.io")
    {
        return new EnvironmentProfile
        {
            Id = "vps",
            DisplayName = "VPS Thử Nghiệm",
            BaseUrl = "https://" + updateDomain,
            ApiBaseUrl = "https://" + updateDomain + "/api",
            ServerHost = host,
            ServerPort = 5733
        };
    }
}
