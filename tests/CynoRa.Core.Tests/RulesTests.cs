/*
 * The rules the update rests on: manifest validation, path and origin checks, install-folder
 * classification, glob matching and the persisted launcher config.
 */
using System.Text;
using System.Text.Json;
using CynoRa.Core;
using CynoRa.Core.Models;
using CynoRa.Core.Security;

namespace CynoRa.Core.Tests;

/// <summary>
/// xUnit never runs tests of one collection in parallel, which protects the static
/// LauncherConfig.CustomConfigPath that the last test sets and clears.
/// </summary>
[Collection(nameof(LauncherConfig))]
public sealed class RulesTests : IDisposable
{
    private readonly DirectoryInfo _work = Directory.CreateTempSubdirectory("cynora-rules-");
    private string Root => _work.FullName;

    public void Dispose() => _work.Delete(recursive: true);

    /// <summary>
    /// The lowercase hex SHA-256 of the three bytes "exe". The install-folder test writes exactly
    /// that content to get a match, and "EXE" to get a mismatch.
    /// </summary>
    private static readonly string ExeHash = Convert.ToHexString(
        System.Security.Cryptography.SHA256.HashData("exe"u8)).ToLowerInvariant();

    /// <summary>
    /// Built new on each call, so a test can change its copy freely. Size 3 is the length of "exe",
    /// and the URL nests the blob under its own hash: a hash starting "ab12" gives
    /// files/ab/12/ab12….
    /// </summary>
    private static ReleaseManifest ValidManifest() => new()
    {
        ManifestVersion = 1, Version = "1.0.0", LaunchExe = "Bin64/Game.exe", LaunchCwd = "Bin64",
        Protected = [.. ManifestValidation.RequiredProtected],
        Files =
        [
            new ManifestFileEntry
            {
                Path = "Bin64/Game.exe", Sha256 = ExeHash, Size = 3, Comp = "zstd", Csize = 12,
                Url = $"files/{ExeHash[..2]}/{ExeHash[2..4]}/{ExeHash}"
            }
        ]
    };

    [Fact]
    public void ManifestValidationEnforcesLivePointerLaunchContractAndBlobUrl()
    {
        ManifestValidation.Validate(ValidManifest(), "1.0.0");
        // The live pointer is accepted only when it names releases/<version>/manifest.json; the
        // 0.9 path for version 1.0.0 below is refused.
        ManifestValidation.Live(new LiveJson { Version = "1.0.0", Manifest = "releases/1.0.0/manifest.json" });

        Assert.Throws<InvalidDataException>(() =>
            ManifestValidation.Live(new LiveJson { Version = "1.0.0", Manifest = "releases/0.9/manifest.json" }));
        var otherExe = ValidManifest();
        otherExe.LaunchExe = "Bin64/Other.exe";
        // A LaunchExe that no file entry provides is refused.
        Assert.Throws<InvalidDataException>(() => ManifestValidation.Validate(otherExe, "1.0.0"));
        var badUrl = ValidManifest();
        // The 00/00 folders don't match the hash's first four characters.
        badUrl.Files[0].Url = "files/00/00/" + ExeHash;
        Assert.Throws<InvalidDataException>(() => ManifestValidation.Validate(badUrl, "1.0.0"));
        var repeated = ValidManifest();
        // This entry comes from a second ValidManifest, so renaming it doesn't rename Files[0].
        // The two paths then differ only in case and must be refused.
        repeated.Files.Add(ValidManifest().Files[0]);
        repeated.Files[1].Path = "bin64/game.exe";
        Assert.Throws<InvalidDataException>(() => ManifestValidation.Validate(repeated, "1.0.0"));
    }

    [Fact]
    public void ManifestParseRejectsKeysRepeatedIgnoringCase()
    {
        // The Replace below depends on these options writing "size":3 exactly. If the output
        // differed, Replace would change nothing and the Throws assertion would fail.
        var json = JsonSerializer.Serialize(ValidManifest(), ManifestJson.Options);
        Assert.Equal("1.0.0", ManifestValidation.Parse<ReleaseManifest>(Encoding.UTF8.GetBytes(json)).Version);

        // Adds "Size":4 right after "size":3, a repeat that differs only in case.
        var doubled = json.Replace("\"size\":3", "\"size\":3,\"Size\":4");
        Assert.Throws<InvalidDataException>(() => ManifestValidation.Parse<ReleaseManifest>(Encoding.UTF8.GetBytes(doubled)));
    }

    /// <summary>
    /// Empty, rooted, parent-escaping, empty-segment and drive-letter paths must each throw.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("/etc/passwd")]
    [InlineData("../outside")]
    [InlineData("Data//a.pak")]
    [InlineData("C:/Windows")]
    public void PathSecurityRejectsUnsafeRelativePaths(string relative)
    {
        Assert.Throws<InvalidDataException>(() => PathSecurity.GetSafeFullPath(Root, relative));
    }

    [Fact]
    public void PathSecurityResolvesUnderRootAndRejectsRepeatsAndLinks()
    {
        // Forward slashes become the platform's separators under the root.
        Assert.Equal(Path.Combine(Root, "Data", "a.pak"), PathSecurity.GetSafeFullPath(Root, "Data/a.pak"));
        Assert.Throws<InvalidDataException>(() => PathSecurity.ValidateUniquePaths(["Data/a.pak", "data/A.pak"]));

        Directory.CreateDirectory(Path.Combine(Root, "real"));
        // A path under a real folder passes even though the file itself doesn't exist.
        PathSecurity.RejectReparsePoints(Path.Combine(Root, "real", "file"));
        Directory.CreateSymbolicLink(Path.Combine(Root, "link"), Path.Combine(Root, "real"));
        // The same file reached through a symbolic link in the path is refused.
        Assert.Throws<InvalidDataException>(() => PathSecurity.RejectReparsePoints(Path.Combine(Root, "link", "file")));
    }

    [Fact]
    public void DownloadOriginAndValidateEndpoints()
    {
        // The origin keeps the scheme, the lowercased host and a non-default port, and drops the
        // path and query.
        Assert.Equal("https://cdn.example:8443/", DownloadOrigin.Of("https://CDN.example:8443/a/b?x=1").AbsoluteUri);
        Assert.True(DownloadOrigin.Same(new Uri("http://127.0.0.1:8080/api"), new Uri("http://127.0.0.1:8080/")));

        // The default config and the VPS preset both pass; the four configs below each fail on one
        // point.
        DownloadAccess.ValidateEndpoints(new LauncherConfig());
        var remote = new LauncherConfig();
        remote.ApplyProfile(EnvironmentProfile.CreateVpsPreset("203.0.113.10", "vps.example"));
        DownloadAccess.ValidateEndpoints(remote);

        foreach (var (baseUrl, api) in new[]
        {
            ("http://vps.example", "http://vps.example/api"),           // plain HTTP off loopback
            ("https://vps.example", "https://other.example/api"),       // API on another origin
            ("https://user:pw@vps.example", "https://vps.example/api"), // user info
            ("https://vps.example", "https://vps.example/api#x"),       // fragment
        })
        {
            var config = new LauncherConfig { BaseUrl = baseUrl, ApiBaseUrl = api, LauncherFeedUrl = baseUrl + "/launcher" };
            Assert.Throws<InvalidDataException>(() => DownloadAccess.ValidateEndpoints(config));
        }
    }

    [Fact]
    public void InstallRootPolicyRejectsRelativeAndDriveRootFolders()
    {
        // A trailing separator is trimmed and the full path is returned.
        Assert.Equal(Root, InstallRootPolicy.Validate(Root + Path.DirectorySeparatorChar));
        Assert.Throws<InvalidDataException>(() => InstallRootPolicy.Validate("game"));
        // A drive root, "/" or a letter root depending on the platform, is refused.
        Assert.Throws<InvalidDataException>(() => InstallRootPolicy.Validate(Path.GetPathRoot(Root)));
    }

    [Fact]
    public void InstallFolderInspectReportsEachKind()
    {
        var root = Path.Combine(Root, "game");
        // The folder hasn't been created yet and still counts as Empty.
        Assert.Equal(InstallFolderKind.Empty, InstallFolder.Inspect(root).Kind);

        Directory.CreateDirectory(Path.Combine(root, ".launcher"));
        File.WriteAllText(Path.Combine(root, "readme.txt"), "");
        // A .launcher folder plus other files, but no installed.json, is NotManaged.
        Assert.Equal(InstallFolderKind.NotManaged, InstallFolder.Inspect(root).Kind);

        File.WriteAllText(Path.Combine(root, ".launcher/installed.json"), "{not json");
        Assert.Equal(InstallFolderKind.CorruptMetadata, InstallFolder.Inspect(root).Kind);

        // The installed record is now valid, but Bin64/Game.exe doesn't exist yet.
        LocalFileSync.SaveInstalled(root, ValidManifest());
        Assert.Equal(InstallFolderKind.ExeMissing, InstallFolder.Inspect(root).Kind);

        Directory.CreateDirectory(Path.Combine(root, "Bin64"));
        File.WriteAllText(Path.Combine(root, "Bin64/Game.exe"), "EXE");
        Assert.Equal(InstallFolderKind.ExeMismatch, InstallFolder.Inspect(root).Kind);

        File.WriteAllText(Path.Combine(root, "Bin64/Game.exe"), "exe");
        Assert.Equal(InstallFolderKind.Managed, InstallFolder.Inspect(root).Kind);

        File.WriteAllText(Path.Combine(root, ".launcher/pending"), "1.0.1");
        // The pending marker wins over a matching exe: the folder reports Interrupted.
        Assert.Equal(InstallFolderKind.Interrupted, InstallFolder.Inspect(root).Kind);
    }

    [Fact]
    public void GlobMatcherMatchesWholePathWithSingleAndDoubleStars()
    {
        // ** crosses folders, matching ignores case, * stops at "/", the whole path must match and
        // an empty list matches nothing.
        Assert.True(GlobMatcher.IsMatch("Accounts/a/b.dat", ["Accounts/**"]));
        Assert.True(GlobMatcher.IsMatch("bin64/cegui.LOG", ["Bin64/CEGUI.log"]));
        Assert.True(GlobMatcher.IsMatch("x.dll", ["*.dll"]));
        Assert.False(GlobMatcher.IsMatch("Bin64/x.dll", ["*.dll"]));
        Assert.False(GlobMatcher.IsMatch("Bin64/CEGUI.log.old", ["Bin64/CEGUI.log"]));
        Assert.False(GlobMatcher.IsMatch("anything", []));
    }

    [Fact]
    public void LauncherConfigLoadsDefaultsSavesAndReadsBack()
    {
        LauncherConfig.CustomConfigPath = Path.Combine(Root, "cfg", "launcher.config.json");
        try
        {
            // The first load writes the file when it is missing and starts on the default profile.
            var fresh = LauncherConfig.LoadPersistent();
            Assert.True(File.Exists(LauncherConfig.CustomConfigPath));
            Assert.Equal(EnvironmentProfile.DefaultId, fresh.ActiveProfileId);

            fresh.InstallRoot = Path.Combine(Root, "game");
            fresh.ApplyProfile(fresh.Profiles.Single(p => p.Id == "vps"));
            fresh.SavePersistent();
            var read = LauncherConfig.LoadPersistent();
            Assert.Equal((fresh.InstallRoot, "vps", "https://vps.example/launcher"), (read.InstallRoot, read.ActiveProfileId, read.LauncherFeedUrl));

            File.WriteAllText(LauncherConfig.CustomConfigPath, "{\"Profiles\":[]}");
            // An empty Profiles list is refilled, here to two profiles.
            Assert.Equal(2, LauncherConfig.Load(LauncherConfig.CustomConfigPath).Profiles.Count);
            File.WriteAllText(LauncherConfig.CustomConfigPath, "{broken");
            // Broken JSON gives the defaults instead of an exception.
            Assert.Equal(EnvironmentProfile.DefaultId, LauncherConfig.Load(LauncherConfig.CustomConfigPath).ActiveProfileId);

            // A folder that cannot be created, access denied (as /sys refuses even root), gives defaults.
            LauncherConfig.CustomConfigPath = "/sys/cynora/launcher.config.json";
            Assert.Equal(EnvironmentProfile.DefaultId, LauncherConfig.LoadPersistent().ActiveProfileId);
        }
        finally
        {
            // Reset even on failure, so later tests use the default config path again.
            LauncherConfig.CustomConfigPath = null;
        }
    }
}
