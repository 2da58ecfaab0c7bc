/*
 * Stand-in for the launcher's update/API server: the release publisher. It turns a folder of game
 * files into a release that the launcher accepts: zstd blobs under files/ named by the content
 * hash, releases/<version>/manifest.json with the fixed launch contract and protected list, and
 * live.json pointing at it.
 */
using System.Security.Cryptography;
using System.Text.Json;
using ZstdSharp;

namespace LauncherServer;

public static class UpdateRelease
{
    private static readonly string[] RequiredProtected =
    [
        "Accounts/**", "Bin64/ShaderCache/**", "Bin64/LogDirectory/**",
        "Bin64/CEGUI.log", "Patch/loginserver.txt", "AxpUpdate.ini"
    ];

    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    public static void Publish(string gameDir, string dataDir, string version, string livePath = "live.json")
    {
        gameDir = Path.GetFullPath(gameDir);
        var files = new List<object>();
        using var compressor = new Compressor();
        foreach (var full in Directory.EnumerateFiles(gameDir, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
        {
            var path = Path.GetRelativePath(gameDir, full).Replace('\\', '/');
            var bytes = File.ReadAllBytes(full);
            var blob = compressor.Wrap(bytes).ToArray();
            var sha = Hex(SHA256.HashData(bytes));
            var url = $"files/{sha[..2]}/{sha.Substring(2, 2)}/{sha}";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dataDir, url))!);
            File.WriteAllBytes(Path.Combine(dataDir, url), blob);
            files.Add(new
            {
                path, sha256 = sha, size = bytes.LongLength, url, comp = "zstd",
                csize = blob.LongLength, compressedSha256 = Hex(SHA256.HashData(blob))
            });
        }

        var manifest = new
        {
            manifestVersion = 1, version, released = DateTime.UtcNow.ToString("yyyy-MM-dd"),
            launchExe = "Bin64/Game.exe", launchArgs = "", launchCwd = "Bin64",
            changelog = new[] { $"Phiên bản {version}" }, files, @protected = RequiredProtected
        };
        var manifestPath = $"releases/{version}/manifest.json";
        Directory.CreateDirectory(Path.Combine(dataDir, "releases", version));
        File.WriteAllText(Path.Combine(dataDir, manifestPath), JsonSerializer.Serialize(manifest, Json));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dataDir, livePath))!);
        File.WriteAllText(Path.Combine(dataDir, livePath),
            JsonSerializer.Serialize(new { version, manifest = manifestPath }, Json));
    }

    private static string Hex(byte[] hash) => Convert.ToHexString(hash).ToLowerInvariant();
}
