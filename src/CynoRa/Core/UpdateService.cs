/*
 * Updates an install folder to the release that the manifest source currently publishes.
 * CheckAsync only compares versions, looks for the pending marker and checks that files exist.
 * RunAsync does the real work in order: it validates the manifest, hashes local files in parallel,
 * checks free disk space, downloads under a semaphore and writes the pending marker, then deletes
 * obsolete files and saves the installed manifest. The update lock, the pending marker and the
 * temp folder all live under the launcher folder inside the install root, and the game must stay
 * closed throughout.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CynoRa.Core.Interfaces;
using CynoRa.Core.Security;

namespace CynoRa.Core;

public sealed partial class UpdateService : IUpdateService
{
    private readonly IManifestSource _manifestSource;
    private readonly IFileVerifier _verifier;
    private readonly IDownloader _downloader;
    private readonly IFileSync _fileSync;
    private readonly int _maxConcurrency;
    private readonly IReadOnlyList<string> _selfProtect;
    private readonly Func<bool> _gameRunning;
    private readonly Func<string, long> _availableSpace;

    public UpdateService(IManifestSource manifestSource, IFileVerifier verifier, IDownloader downloader, IFileSync fileSync,
        int maxConcurrency = 6, IReadOnlyList<string>? selfProtect = null,
        Func<bool>? gameRunning = null, Func<string, long>? availableSpace = null)
    {
        // Zero or a negative value would make the SemaphoreSlim gate unusable, so it is rejected
        // here.
        if (maxConcurrency < 1) throw new ArgumentOutOfRangeException(nameof(maxConcurrency));
        _manifestSource = manifestSource;
        _verifier = verifier;
        _downloader = downloader;
        _fileSync = fileSync;
        _maxConcurrency = maxConcurrency;
        // Without these defaults, the service uses the launcher's own protect patterns, treats the
        // game as never running and reads free space from the drive that holds the install root.
        _selfProtect = selfProtect ?? LauncherSelfProtect.Patterns;
        _gameRunning = gameRunning ?? (() => false);
        _availableSpace = availableSpace ?? (r =>
            new DriveInfo(Path.GetPathRoot(r)!).AvailableFreeSpace);
    }

    // an update modifies the game files, so the game must be closed
    private void RequireStopped()
    {
        if (_gameRunning()) throw new InvalidOperationException("Hãy đóng game trước khi kiểm tra/cập nhật.");
    }

    /// <summary>
    /// Does no hashing, so a file that exists but has changed still counts as up to date here; only
    /// RunAsync detects it.
    /// </summary>
    public async Task<UpdateCheckResult> CheckAsync(string installRoot, CancellationToken ct)
    {
        installRoot = InstallRootPolicy.Validate(installRoot);
        LiveJson live = await _manifestSource.GetLiveAsync(ct);
        ManifestValidation.Live(live);
        ReleaseManifest remote = await _manifestSource.GetManifestAsync(live.Manifest, ct);
        ManifestValidation.Validate(remote, live.Version);

        var local = LocalFileSync.TryReadInstalled(installRoot);
        if (local is null || local.Version != remote.Version)
            return new UpdateCheckResult(true, remote, local?.Version);

        // RunAsync writes this marker before downloading and deletes it only after the installed
        // manifest is saved, so its presence means an earlier run did not finish.
        if (File.Exists(PathSecurity.GetSafeFullPath(installRoot, ".launcher/pending")))
            return new UpdateCheckResult(true, remote, local.Version);

        // Entries matching NeverInstalled are skipped because RunAsync never installs them, so
        // their absence must not trigger an update.
        foreach (ManifestFileEntry entry in remote.Files.Where(e => !GlobMatcher.IsMatch(e.Path, ProtectedPaths.NeverInstalled)))
        {
            ct.ThrowIfCancellationRequested();
            if (!File.Exists(PathSecurity.GetSafeFullPath(installRoot, entry.Path)))
                return new UpdateCheckResult(true, remote, local.Version);
        }
        return new UpdateCheckResult(false, remote, local.Version);
    }

    public async Task<UpdateResult> RunAsync(string installRoot, IProgress<UpdateProgress>? progress, CancellationToken ct)
    {
        installRoot = InstallRootPolicy.Validate(installRoot);
        RequireStopped();

        // The lock file below needs its folder to exist, and FileShare.None makes a second opener
        // fail until this method returns.
        Directory.CreateDirectory(installRoot);
        Directory.CreateDirectory(PathSecurity.GetSafeFullPath(installRoot, ".launcher"));

        // protect the client from a second launcher instance
        using FileStream updateLock = new(
            PathSecurity.GetSafeFullPath(installRoot, ".launcher/update.lock"),
            FileMode.OpenOrCreate,
            FileAccess.ReadWrite,
            FileShare.None);

        progress?.Report(new UpdateProgress("checking manifest", null, 0, 0, 0, 0, 0));

        LiveJson live = await _manifestSource.GetLiveAsync(ct);
        ManifestValidation.Live(live);

        ReleaseManifest remote = await _manifestSource.GetManifestAsync(live.Manifest, ct);
        ManifestValidation.Validate(remote, live.Version);

        // every remote path must resolve safely under the root before anything else
        foreach (ManifestFileEntry entry in remote.Files)
            PathSecurity.GetSafeFullPath(installRoot, entry.Path);

        // Null when nothing is installed yet; in that case the shrink check is skipped and no
        // obsolete file can be deleted.
        ReleaseManifest? currentManifest = LocalFileSync.TryReadInstalled(installRoot);

        // a client overwritten by a launcher update keeps its own files.json, but the installed
        // files must be kept: without them FindObsoleteFiles would delete the whole game client
        // (dlls, data) as "not in the manifest"
        IReadOnlyList<string> protectedGlobs = remote.Protected
                                                .Concat(_selfProtect)
                                                .Concat(ProtectedPaths.ImmutableProtected)
                                                .Distinct()
                                                .ToList();

        // a manifest far smaller than the current release means the manifest is broken or the
        // release was published half-way: never equate that with "delete the client"
        if (currentManifest is not null && currentManifest.Files.Count >= 20 &&
            remote.Files.Count < currentManifest.Files.Count / 2)
        {
            // For example, with 100 installed files a manifest of 49 throws and one of 50 passes;
            // an install with 19 files never triggers the check, and integer division turns 21
            // into a threshold of 10.
            throw new InvalidOperationException(
                $"Manifest mới chỉ có {remote.Files.Count} file, trong khi bản đang cài ({currentManifest.Version}) có {currentManifest.Files.Count} file — " +
                "có thể manifest bị lỗi hoặc là bản publish chưa hoàn chỉnh. Đã huỷ cập nhật để tránh xoá nhầm dữ liệu client.");
        }

        var entries = remote.Files.Where(e => !GlobMatcher.IsMatch(e.Path, ProtectedPaths.NeverInstalled)).ToList();

        // --- phase 1: hash existing files in parallel (progress by bytes hashed) ---
        var needsDownload = new bool[entries.Count];
        // Protected and missing files are added to the total but never hashed, so the byte
        // progress may jump past them.
        long verifyTotal = entries.Sum(e => e.Size);
        long verifiedBytes = 0;
        int verified = 0;
        using var gate = new SemaphoreSlim(_maxConcurrency);

        // Each call writes only its own index of needsDownload, so no lock is needed. A missing
        // file is always downloaded, even if it is protected, while an existing protected file is
        // never replaced.
        async ValueTask VerifyOneAsync(int index, CancellationToken token)
        {
            ManifestFileEntry entry = entries[index];
            string target = PathSecurity.GetSafeFullPath(installRoot, entry.Path);
            if (!File.Exists(target)) needsDownload[index] = true;
            else if (!_fileSync.IsProtected(entry.Path, protectedGlobs))
                needsDownload[index] = !string.Equals(await _verifier.Sha256Async(target, token), entry.Sha256, StringComparison.OrdinalIgnoreCase);
            progress?.Report(new UpdateProgress("verifying", entry.Path, Interlocked.Add(ref verifiedBytes, entry.Size), verifyTotal, Interlocked.Increment(ref verified), entries.Count, 0));
        }

        // Hashing runs on at most four workers whatever _maxConcurrency is, because it is bound by
        // disk rather than network.
        await Parallel.ForEachAsync(Enumerable.Range(0, entries.Count),
            new ParallelOptions { CancellationToken = ct, MaxDegreeOfParallelism = Math.Clamp(_maxConcurrency, 1, 4) },
            VerifyOneAsync);

        // --- phase 2: collect missing/changed files ---
        List<ManifestFileEntry> toDownload = entries.Where((_, index) => needsDownload[index]).ToList();

        var temp = PathSecurity.GetSafeFullPath(installRoot, ".launcher/tmp");
        // Starts with 1 MiB of headroom on top of the computed need.
        long requiredBytes = 1024L * 1024L;
        foreach (ManifestFileEntry entry in toDownload)
        {
            string tempName = TempName(entry);
            string archive = PathSecurity.GetSafeFullPath(temp, tempName + ".zst");
            string plain = PathSecurity.GetSafeFullPath(temp, tempName);
            // Leftover partial files in the temp folder count as space already used, capped at the
            // expected size so that an oversized leftover can't make the result negative.
            long archiveExisting = File.Exists(archive) ? Math.Min(entry.Csize, new FileInfo(archive).Length) : 0;
            long plainExisting = File.Exists(plain) ? Math.Min(entry.Size, new FileInfo(plain).Length) : 0;
            // An overflowing sum throws OverflowException instead of wrapping to a small number
            // that would pass the space check.
            checked
            {
                requiredBytes += Math.Max(0, entry.Size - plainExisting) +
                                 Math.Max(0, entry.Csize - archiveExisting);
            }
        }

        if (_availableSpace(installRoot) < requiredBytes)
            throw new IOException($"Không đủ dung lượng. Cần thêm khoảng {requiredBytes / 1024.0 / 1024 / 1024:F2} GiB để tải và giải nén.");
        progress?.Report(new UpdateProgress("space checked", null, requiredBytes, entries.Sum(e => e.Size), 0, toDownload.Count, 0));

        // --- phase 3: download ---
        Directory.CreateDirectory(temp);
        string pendingPath = PathSecurity.GetSafeFullPath(installRoot, ".launcher/pending");
        // The marker is written only after the space check passes, so a run that fails before this
        // line leaves an intact install flagged as up to date.
        File.WriteAllText(pendingPath, remote.Version);

        // One slot per download, holding that file's latest reported byte count; the progress
        // callback adds them all to get the overall figure.
        long[] done = new long[toDownload.Count];
        long total = toDownload.Sum(e => e.Csize);
        var stopwatch = Stopwatch.StartNew();
        int filesDone = 0;
        object speedLock = new();
        double lastSpeedSampleSeconds = 0;
        long lastSpeedSampleBytes = 0;
        double lastSpeedMBps = 0;

        var blocked = new ConcurrentBag<string>();

        // Every task starts at once and then waits on the gate, so at most _maxConcurrency
        // downloads run at a time. The game check is repeated before each file.
        async Task DownloadEntryAsync(ManifestFileEntry entry, int i)
        {
            await gate.WaitAsync(ct);
            try
            {
                RequireStopped();
                await DownloadOneAsync(entry, temp, installRoot, new InlineProgress(bytes =>
                {
                    // Exchange replaces the value rather than adding to it, so the reported values
                    // are treated as running totals per file.
                    Interlocked.Exchange(ref done[i], bytes);
                    long transferred = 0;
                    for (int j = 0; j < done.Length; j++)
                        transferred += Interlocked.Read(ref done[j]);
                    double speed;
                    lock (speedLock)
                    {
                        double elapsed = stopwatch.Elapsed.TotalSeconds;
                        double sampleDuration = elapsed - lastSpeedSampleSeconds;
                        // Speed is sampled at most every 0.4 s; for example, 10 MiB more over 0.5
                        // s gives 20 MB/s, and reports between samples reuse the last value.
                        if (sampleDuration >= 0.4)
                        {
                            lastSpeedMBps =
                                (transferred - lastSpeedSampleBytes) / 1024.0 / 1024.0 / sampleDuration;
                            lastSpeedSampleSeconds = elapsed;
                            lastSpeedSampleBytes = transferred;
                        }
                        speed = lastSpeedMBps;
                    }
                    progress?.Report(new UpdateProgress("downloading", entry.Path, transferred, total, Volatile.Read(ref filesDone), toDownload.Count, speed));
                }), ct);
                Interlocked.Increment(ref filesDone);
            }
            catch (FileBlockedBySecurityException ex)
            {
                foreach (string path in ex.Paths)
                    blocked.Add(path);
            }
            finally { gate.Release(); }
        }

        await Task.WhenAll(toDownload.Select((e, i) => DownloadEntryAsync(e, i)));

        ct.ThrowIfCancellationRequested();

        // All blocked paths are reported together, sorted, and the run stops before any cleanup,
        // with the pending marker still in place.
        if (!blocked.IsEmpty)
            throw new FileBlockedBySecurityException(blocked.Order(StringComparer.OrdinalIgnoreCase).ToList());
        RequireStopped();

        // --- phase 4: cleanup obsolete files (only after the new manifest applies cleanly) ---
        int deleted = 0;
        progress?.Report(new UpdateProgress("cleaning up", null, 0, 0, 0, 0, 0));

        // verify size and SHA against the installed manifest before deleting
        var installedByPath = currentManifest?.Files.ToDictionary(e => e.Path, StringComparer.OrdinalIgnoreCase)
                              ?? new Dictionary<string, ManifestFileEntry>();
        foreach (string path in _fileSync.FindObsoleteFiles(installRoot, remote))
        {
            ct.ThrowIfCancellationRequested();
            RequireStopped();
            if (_fileSync.IsProtected(path, protectedGlobs)) continue;
            // A file that the installed release never shipped, such as a user-created one, is
            // always left alone.
            if (!installedByPath.TryGetValue(path, out ManifestFileEntry? served)) continue;
            string full = PathSecurity.GetSafeFullPath(installRoot, path);
            // A file is deleted only when its size and hash still match what was installed, so
            // locally modified files survive.
            bool safeToDelete = File.Exists(full) &&
                                new FileInfo(full).Length == served.Size &&
                                await _verifier.Sha256Async(full, ct) == served.Sha256;
            if (safeToDelete)
            {
                _fileSync.DeleteFile(installRoot, path);
                deleted++;
            }
        }

        ct.ThrowIfCancellationRequested();

        // The manifest is saved before the marker is removed; a crash between the two only makes
        // CheckAsync ask for another run.
        LocalFileSync.SaveInstalled(installRoot, remote);
        File.Delete(pendingPath);
        if (Directory.Exists(temp))
        {
            // Leftovers that can't be removed are ignored, because the update itself has already
            // been applied.
            try { Directory.Delete(temp, recursive: true); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }

        return new UpdateResult
        {
            Manifest = remote,
            Downloaded = toDownload.Count,
            Skipped = entries.Count - toDownload.Count,
            Deleted = deleted
        };
    }

    /// <summary>
    /// Removes both temp copies of the entry, ignoring IO and access errors, and wraps the cause in
    /// an exception that names only this entry's path.
    /// </summary>
    private static FileBlockedBySecurityException Blocked(ManifestFileEntry entry, string plain, string compressed, Exception inner)
    {
        try { File.Delete(plain); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        try { File.Delete(compressed); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }

        return new FileBlockedBySecurityException([entry.Path], inner);
    }

    /// <summary>
    /// Returns 64 lowercase hex characters that change when the path, either hash or the compressed
    /// size changes, so a partial file left for another revision of the entry never gets the same
    /// name.
    /// </summary>
    private static string TempName(ManifestFileEntry entry)
    {
        byte[] bytes = SHA256.HashData(Encoding.UTF8.GetBytes($"{entry.Path}\n{entry.Sha256}\n{entry.CompressedSha256}\n{entry.Csize}"));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>
    /// Runs the action synchronously on the reporting thread, unlike Progress&lt;T&gt;, which posts
    /// to the captured synchronization context.
    /// </summary>
    private sealed class InlineProgress(Action<long> action) : IProgress<long>
    {
        public void Report(long value) => action(value);
    }
}
