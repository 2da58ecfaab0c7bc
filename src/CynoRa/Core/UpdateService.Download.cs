/*
 * The download step of UpdateService: fetch one zstd blob, check it, unpack it and place it.
 */
using System.IO;
using CynoRa.Core.Security;
using ZstdSharp;

namespace CynoRa.Core;

public sealed partial class UpdateService
{
    /// <summary>
    /// Downloads entry.Url into the temp folder, checks the compressed hash when the manifest gives
    /// one, unpacks it and checks size and hash before placing it. A copy that fails a check is
    /// deleted so the next run downloads it afresh; an antivirus block becomes Blocked(...).
    /// </summary>
    private async Task DownloadOneAsync(ManifestFileEntry entry, string temp, string installRoot, IProgress<long> progress, CancellationToken ct)
    {
        string tempName = TempName(entry);
        string compressed = PathSecurity.GetSafeFullPath(temp, tempName + ".zst");
        string plain = PathSecurity.GetSafeFullPath(temp, tempName);
        try
        {
            await _downloader.DownloadAsync(entry.Url, compressed, entry.Csize, progress, ct);
            if (entry.CompressedSha256 is not null && await _verifier.Sha256Async(compressed, ct) != entry.CompressedSha256)
            {
                File.Delete(compressed);
                throw new InvalidDataException($"File nén {entry.Path} không khớp hash trong manifest.");
            }

            await using (var input = File.OpenRead(compressed))
            await using (var unpack = new DecompressionStream(input))
            await using (var output = File.Create(plain))
                await unpack.CopyToAsync(output, ct);

            if (new FileInfo(plain).Length != entry.Size || await _verifier.Sha256Async(plain, ct) != entry.Sha256)
            {
                File.Delete(plain);
                File.Delete(compressed);
                throw new InvalidDataException($"File {entry.Path} sau giải nén không khớp kích thước hoặc hash.");
            }

            _fileSync.PlaceFile(installRoot, entry.Path, plain);
            File.Delete(compressed);
        }
        catch (ZstdException ex)
        {
            File.Delete(plain);
            File.Delete(compressed);
            throw new InvalidDataException($"File nén {entry.Path} không giải nén được.", ex);
        }
        catch (IOException ex) when (FileBlockedBySecurityException.IsVirusBlock(ex))
        {
            throw Blocked(entry, plain, compressed, ex);
        }
    }
}
