/*
 * The --verify flow end to end: the classes joined as Program.RunVerifyAsync joins them, against
 * the stand-in launcher server started in-process on a folder of game files.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using CynoRa.Core;
using CynoRa.Core.Models;
using CynoRa.Core.Security;
using CynoRa.Core.Services;
using LauncherServer;
using Microsoft.AspNetCore.Builder;
using ZstdSharp;

namespace CynoRa.Core.Tests;

/// <summary>
/// InitializeAsync runs before each test and DisposeAsync after it, so every test starts with fresh
/// folders and its own server on release 1.0.0.
/// </summary>
public sealed class UpdateFlowTests : IAsyncLifetime
{
    /// <summary>
    /// Under one temp folder, "game" holds the source files, "data" receives the published manifest
    /// and compressed blobs that the server serves, and "install" is the root the launcher updates.
    /// </summary>
    private readonly DirectoryInfo _work = Directory.CreateTempSubdirectory("cynora-flow-");
    private string Game => Path.Combine(_work.FullName, "game");
    private string Data => Path.Combine(_work.FullName, "data");
    private string Root => Path.Combine(_work.FullName, "install");
    private WebApplication _server = null!;
    private string _baseUrl = "";

    public async Task InitializeAsync()
    {
        // Of these five files, the first run installs four and leaves out Patch/loginserver.txt;
        // a.pak is 200,000 bytes so that half of its blob is enough to resume from.
        WriteGameFile("Bin64/Game.exe", "game v1");
        WriteGameFile("Data/a.pak", new string('a', 200_000));
        WriteGameFile("Data/old.pak", "dropped later");
        WriteGameFile("AxpUpdate.ini", "ServerIP=0.0.0.0\n");
        WriteGameFile("Patch/loginserver.txt", "the launcher writes this one");
        (_server, _baseUrl) = await LauncherServerHost.StartAsync(new ServerOptions(0, Data, Game, "1.0.0"));
    }

    public async Task DisposeAsync()
    {
        // The server is stopped before its data folder is deleted underneath it.
        await _server.DisposeAsync();
        _work.Delete(recursive: true);
    }

    private void WriteGameFile(string path, string text)
    {
        var full = Path.Combine(Game, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        File.WriteAllText(full, text);
    }

    private string Installed(string path) => Path.Combine(Root, path);

    /// <summary>
    /// The profile sets ApiBaseUrl to BaseUrl plus "api", the endpoints are validated, and a client
    /// is built from a credential store in the temp folder; UpdateService then runs with up to six
    /// transfers and asks a launcher rooted at the install folder whether the game is running.
    /// </summary>
    private async Task<UpdateResult> VerifyAsync(IProgress<UpdateProgress>? progress = null)
    {
        var config = new LauncherConfig();
        config.ApplyProfile(new EnvironmentProfile { BaseUrl = _baseUrl, ApiBaseUrl = _baseUrl + "api" });
        DownloadAccess.ValidateEndpoints(config);
        var access = DownloadAccess.ForLauncher(new WindowsCredentialStore(Path.Combine(_work.FullName, "cred")));
        Assert.True(access.For(config.BaseUrl).HasCredential);
        using var http = access.For(config.BaseUrl).CreateClient();
        var processLauncher = new GameProcessLauncher(() => Root);
        var service = new UpdateService(
            new HttpManifestSource(http, config.BaseUrl),
            new Sha256FileVerifier(),
            new RangeHttpDownloader(http, config.BaseUrl),
            new LocalFileSync(),
            maxConcurrency: 6,
            gameRunning: () => processLauncher.IsRunning);
        // Everything is rebuilt on each call, so two runs share only what is on disk.
        return await service.RunAsync(Root, progress, CancellationToken.None);
    }

    [Fact]
    public async Task FreshInstallPlacesFilesAndSecondRunDownloadsNothing()
    {
        // Four of the five source files are downloaded, the installed manifest records 1.0.0, no
        // pending marker is left, and the folder inspects as Managed.
        var first = await VerifyAsync();
        Assert.Equal(("1.0.0", 4, 0, 0), (first.Manifest.Version, first.Downloaded, first.Skipped, first.Deleted));
        Assert.Equal("game v1", File.ReadAllText(Installed("Bin64/Game.exe")));
        Assert.Equal(new string('a', 200_000), File.ReadAllText(Installed("Data/a.pak")));
        Assert.False(File.Exists(Installed("Patch/loginserver.txt")));
        Assert.Equal("1.0.0", LocalFileSync.ReadInstalled(Root)!.Version);
        Assert.False(File.Exists(Installed(".launcher/pending")));
        Assert.Equal(InstallFolderKind.Managed, InstallFolder.Inspect(Root).Kind);

        // On the second run all four installed files match and are skipped.
        var second = await VerifyAsync();
        Assert.Equal((0, 4, 0), (second.Downloaded, second.Skipped, second.Deleted));
    }

    [Fact]
    public async Task ChangedLocalFileIsDownloadedAgain()
    {
        await VerifyAsync();
        // The changed content no longer matches its hash, so one file is downloaded and three are
        // skipped.
        File.WriteAllText(Installed("Data/a.pak"), "tampered");

        var result = await VerifyAsync();

        Assert.Equal((1, 3), (result.Downloaded, result.Skipped));
        Assert.Equal(new string('a', 200_000), File.ReadAllText(Installed("Data/a.pak")));
    }

    [Fact]
    public async Task NewReleasePrunesDroppedFileButKeepsProtectedAndUserFiles()
    {
        await VerifyAsync();
        // mine.txt is in no manifest, old.pak and AxpUpdate.ini are dropped from the source, and
        // Game.exe changes before release 1.0.1 is published.
        File.WriteAllText(Installed("Data/mine.txt"), "player's own file");
        File.Delete(Path.Combine(Game, "Data/old.pak"));
        File.Delete(Path.Combine(Game, "AxpUpdate.ini"));
        WriteGameFile("Bin64/Game.exe", "game v2");
        UpdateRelease.Publish(Game, Data, "1.0.1");

        var result = await VerifyAsync();

        // Game.exe is downloaded, a.pak is skipped and old.pak is deleted; AxpUpdate.ini, also
        // dropped, survives as protected, and mine.txt is kept.
        Assert.Equal(("1.0.1", 1, 1, 1), (result.Manifest.Version, result.Downloaded, result.Skipped, result.Deleted));
        Assert.Equal("game v2", File.ReadAllText(Installed("Bin64/Game.exe")));
        Assert.False(File.Exists(Installed("Data/old.pak")));
        Assert.True(File.Exists(Installed("AxpUpdate.ini")));
        Assert.True(File.Exists(Installed("Data/mine.txt")));
    }

    [Fact]
    public async Task PartialTempFileIsResumed()
    {
        await VerifyAsync();
        File.Delete(Installed("Data/a.pak"));
        var entry = LocalFileSync.ReadInstalled(Root)!.Files.Single(f => f.Path == "Data/a.pak");
        var blob = File.ReadAllBytes(Path.Combine(Data, entry.Url));
        // The test rebuilds the temp-file name as lowercase hex SHA-256 over the path, hash,
        // compressed hash and csize joined by newlines, so the partial file lands where the
        // download looks for it.
        var tempName = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            $"{entry.Path}\n{entry.Sha256}\n{entry.CompressedSha256}\n{entry.Csize}"))).ToLowerInvariant();
        Directory.CreateDirectory(Installed(".launcher/tmp"));
        // With a blob of N bytes, N/2 bytes are written, so the first "downloading" report must
        // show BytesDone equal to N/2, which shows the download resumed rather than restarted.
        File.WriteAllBytes(Installed($".launcher/tmp/{tempName}.zst"), blob[..(blob.Length / 2)]);
        var progress = new Recorder();

        var result = await VerifyAsync(progress);

        Assert.Equal(1, result.Downloaded);
        Assert.Equal(blob.Length / 2, progress.Reports.First(p => p.Phase == "downloading").BytesDone);
        Assert.Equal(new string('a', 200_000), File.ReadAllText(Installed("Data/a.pak")));
    }

    [Fact]
    public async Task BlobNotMatchingItsHashIsRejected()
    {
        // Game.exe's blob unpacks right but is not the one its compressed hash names; a.pak's and
        // old.pak's, listed without one, are sound zstd of other content and no zstd at all.
        var manifestPath = Path.Combine(Data, "releases/1.0.0/manifest.json");
        var manifest = JsonNode.Parse(File.ReadAllText(manifestPath))!;
        // Damage rewrites one entry's blob and its csize in the manifest and, unless asked to keep
        // it, removes compressedSha256, so only the checks after decompression can catch the
        // change.
        void Damage(string path, Func<byte[], byte[]> change, bool keepCompressedHash = false)
        {
            var entry = manifest["files"]!.AsArray().Single(f => (string?)f!["path"] == path)!.AsObject();
            var blobPath = Path.Combine(Data, (string)entry["url"]!);
            var blob = change(File.ReadAllBytes(blobPath));
            File.WriteAllBytes(blobPath, blob);
            entry["csize"] = blob.Length;
            if (!keepCompressedHash) entry.Remove("compressedSha256");
        }
        var zstd = new Compressor();
        // The two frames join to the right text, which leaves only the compressed hash to catch
        // this blob.
        Damage("Bin64/Game.exe", _ => [.. zstd.Wrap("game "u8), .. zstd.Wrap("v1"u8)], keepCompressedHash: true);
        Damage("Data/a.pak", _ => zstd.Wrap(Encoding.UTF8.GetBytes(new string('b', 200_000))).ToArray());
        // XOR with 0xFF flips every bit of the first byte, so the blob no longer starts as a zstd
        // frame.
        Damage("Data/old.pak", blob => { blob[0] ^= 0xFF; return blob; });
        File.WriteAllText(manifestPath, manifest.ToJsonString());

        await Assert.ThrowsAsync<InvalidDataException>(() => VerifyAsync());

        foreach (var path in new[] { "Bin64/Game.exe", "Data/a.pak", "Data/old.pak" })
            Assert.False(File.Exists(Installed(path)), path);
        // Nothing is left in the temp folder for the next run to resume from.
        Assert.Empty(Directory.GetFiles(Installed(".launcher/tmp")));
        // A run that fails this way leaves the folder inspected as Interrupted rather than
        // Managed.
        Assert.Equal(InstallFolderKind.Interrupted, InstallFolder.Inspect(Root).Kind);
    }

    /// <summary>
    /// Reports can come from several transfers at once, so Report adds to the list under a lock.
    /// </summary>
    private sealed class Recorder : IProgress<UpdateProgress>
    {
        public List<UpdateProgress> Reports { get; } = [];
        public void Report(UpdateProgress value) { lock (Reports) Reports.Add(value); }
    }
}
