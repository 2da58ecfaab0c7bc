/*
 * Holds the launcher's per-user settings and loads them from JSON, falling back to built-in
 * defaults whenever a file is missing or unreadable. LoadPersistent is the normal entry point: on
 * first run it copies a seed file shipped beside the executable, or a fresh default, into the
 * per-user location and saves it there; later runs read that copy. ApplyProfile copies one
 * profile's endpoints onto the flat fields, and SavePersistent writes the whole object back
 * through a temp file and a move, so a crash mid-write leaves the old file in place.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CynoRa.Core.Models;

namespace CynoRa.Core;

public sealed class LauncherConfig
{
    public string ActiveProfileId { get; set; } = EnvironmentProfile.DefaultId;

    public string BaseUrl { get; set; } = EnvironmentProfile.LocalDev.BaseUrl;
    public string ApiBaseUrl { get; set; } = EnvironmentProfile.LocalDev.ApiBaseUrl;
    public string LauncherFeedUrl { get; set; } = EnvironmentProfile.LocalDev.LauncherFeedUrl;
    public string InstallRoot { get; set; } = "";
    public bool AllowOfflinePlay { get; set; }

    public string LaunchExe { get; set; } = "";
    public string LaunchArgs { get; set; } = "";
    public string LaunchCwd { get; set; } = "";
    public string ServerHost { get; set; } = EnvironmentProfile.LocalDev.ServerHost;
    public int ServerPort { get; set; } = EnvironmentProfile.LocalDev.ServerPort;

    /// <summary>
    /// Only an explicit empty list on load triggers re-seeding; a file that omits the property
    /// keeps these initializer defaults.
    /// </summary>
    public List<EnvironmentProfile> Profiles { get; set; } =
    [
        EnvironmentProfile.LocalDev,
        EnvironmentProfile.CreateVpsPreset("203.0.113.10", "vps.example")
    ];

    /// <summary>
    /// When set, this path replaces the per-user location for both loading and saving.
    /// </summary>
    public static string? CustomConfigPath { get; set; }

    public static string PersistentConfigPath =>
        CustomConfigPath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CynoRa", "launcher.config.json");

    public static LauncherConfig Load(string path)
    {
        if (File.Exists(path))
        {
            // Any failure while reading or parsing is swallowed and yields defaults, so a corrupt
            // file never stops the launcher from starting.
            try
            {
                // ManifestJson.Options matches names case-insensitively, so the PascalCase output
                // of SavePersistent reads back.
                var c = JsonSerializer.Deserialize<LauncherConfig>(File.ReadAllText(path), ManifestJson.Options);
                if (c != null)
                {
                    if (c.Profiles.Count == 0)
                    {
                        c.Profiles.Add(EnvironmentProfile.CreateLocalDev());
                        c.Profiles.Add(EnvironmentProfile.CreateVpsPreset("203.0.113.10", "vps.example"));
                    }
                    return c;
                }
            }
            catch { }
        }
        return new LauncherConfig();
    }

    public static LauncherConfig LoadPersistent()
    {
        var path = PersistentConfigPath;
        var dir  = Path.GetDirectoryName(path)!;
        if (!File.Exists(path))
        {
            var seed = Path.Combine(AppContext.BaseDirectory, "launcher.config.json");
            try
            {
                Directory.CreateDirectory(dir);
                if (File.Exists(seed))
                {
                    var cfg = Load(seed);
                    cfg.SavePersistent();
                    return cfg;
                }
                var fresh = new LauncherConfig();
                fresh.SavePersistent();
                return fresh;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // If the per-user folder cannot be created or written, the seed is read directly
                // on each run; Load returns defaults if the seed is missing too.
                return Load(seed);
            }
        }
        return Load(path);
    }

    public void SavePersistent()
    {
        var path = PersistentConfigPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
        // A unique temp name keeps concurrent saves from colliding on the same temp file.
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var stream = new FileStream(
                temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(json);
                stream.Write(bytes);
                // Flushing to disk before the move means the renamed file already holds the full
                // content.
                stream.Flush(flushToDisk: true);
            }
            File.Move(temp, path, overwrite: true);
        }
        finally
        {
            // Removes the temp file if writing or moving failed; after a successful move that name
            // no longer exists and the delete does nothing.
            File.Delete(temp);
        }
    }

    public void ApplyProfile(EnvironmentProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        ActiveProfileId   = profile.Id;
        BaseUrl           = profile.BaseUrl;
        ApiBaseUrl        = profile.ApiBaseUrl;
        ServerHost        = profile.ServerHost;
        ServerPort        = profile.ServerPort;
        LauncherFeedUrl   = string.IsNullOrWhiteSpace(profile.LauncherFeedUrl)
            ? new Uri(profile.BaseUrl).GetLeftPart(UriPartial.Authority) + "/launcher"
            : profile.LauncherFeedUrl;
    }
}
