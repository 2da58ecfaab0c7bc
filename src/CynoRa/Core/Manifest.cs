/*
 * Defines the release descriptions fetched from the server and the rules a description must pass
 * before the launcher uses it. Parse turns raw bytes into a typed object after rejecting repeated
 * or case-variant keys. Validate then enforces a fixed launch contract, a fixed protected list,
 * content-addressed blob URLs, unique relative paths and the presence of the game executable. Live
 * checks that the live pointer names the manifest of its own version. A broken rule raises
 * InvalidDataException, which readers such as LocalFileSync treat as an unusable file.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using CynoRa.Core.Security;

namespace CynoRa.Core;

public sealed class LiveJson
{
    public string Version { get; set; } = "";
    public string Manifest { get; set; } = "";
}

public sealed class ReleaseManifest
{
    public int ManifestVersion { get; set; }
    public string Version { get; set; } = "";
    public string Released { get; set; } = "";
    public string LaunchExe { get; set; } = "";
    public string LaunchArgs { get; set; } = "";
    public string LaunchCwd { get; set; } = "";
    public List<string> Changelog { get; set; } = [];
    public List<ManifestFileEntry> Files { get; set; } = [];
    public List<string> Protected { get; set; } = [];
}

public sealed class ManifestFileEntry
{
    public string Path { get; set; } = "";
    public string Sha256 { get; set; } = "";
    /// <summary>
    /// Marked required, so a file entry with no size fails to deserialize instead of defaulting to
    /// zero.
    /// </summary>
    [JsonRequired] public long Size { get; set; }
    public string Url { get; set; } = "";
    public string Comp { get; set; } = "";
    public long Csize { get; set; }
    public string? CompressedSha256 { get; set; }
}

public static class ManifestJson
{
    /// <summary>
    /// Camel-case output with case-insensitive input; Parse relies on this pairing when it rejects
    /// keys that differ only in case.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true
    };
}

public static class ManifestValidation
{
    /// <summary>
    /// Validate demands exactly this list, in this order, in every manifest.
    /// </summary>
    public static readonly string[] RequiredProtected =
    [
        "Accounts/**", "Bin64/ShaderCache/**", "Bin64/LogDirectory/**",
        "Bin64/CEGUI.log", "Patch/loginserver.txt", "AxpUpdate.ini"
    ];

    public static void Version(string version)
    {
        // Accepts 1 to 64 characters that start with a letter or digit and continue with letters,
        // digits, dot, underscore or hyphen: 1.4.2-rc1 passes, while -1 or a 65-character name
        // fails.
        if (version is null ||
            !Regex.IsMatch(version, "\\A[A-Za-z0-9][A-Za-z0-9._-]{0,63}\\z"))
            throw new InvalidDataException("Phiên bản manifest không hợp lệ.");
        // The version becomes a path segment under releases/, so it must also pass the
        // relative-path rules.
        PathSecurity.ValidateRelativePath(version);
    }

    public static void Live(LiveJson live)
    {
        Version(live.Version);
        // This is an exact ordinal match: for version 1.4.2 the only accepted value is
        // releases/1.4.2/manifest.json.
        if (live.Manifest != $"releases/{live.Version}/manifest.json")
            throw new InvalidDataException("live.json không trỏ tới manifest của phiên bản đã chọn.");
    }

    public static void Validate(ReleaseManifest manifest, string version)
    {
        Version(version);
        // The version is checked first, so this comparison is against a well-formed name; the file
        // count must be between 1 and 100000.
        if (manifest.ManifestVersion != 1 || manifest.Version != version ||
            manifest.Files == null || manifest.Files.Count == 0 ||
            manifest.Files.Count > 100_000)
        {
            throw new InvalidDataException("Manifest không hợp lệ hoặc không được hỗ trợ.");
        }

        if (manifest.LaunchExe != "Bin64/Game.exe" ||
            manifest.LaunchCwd != "Bin64" ||
            manifest.LaunchArgs == null || manifest.LaunchArgs.Contains('\0') ||
            manifest.Changelog == null || manifest.Changelog.Any(x => x is null) ||
            manifest.Protected == null || !manifest.Protected.SequenceEqual(RequiredProtected))
        {
            throw new InvalidDataException("Manifest thay đổi hợp đồng khởi động hoặc file được bảo vệ.");
        }

        long total = 0;
        long compressedTotal = 0;
        foreach (var file in manifest.Files)
        {
            // Hashes must be 64 lowercase hex characters, Size may be zero but Csize must be
            // positive, and zstd is the only compression accepted.
            if (file is null || !IsHash(file.Sha256) || file.Size < 0 || file.Csize <= 0 ||
                file.Comp != "zstd" ||
                (file.CompressedSha256 is not null && !IsHash(file.CompressedSha256)))
            {
                throw new InvalidDataException("Kích thước, hash hoặc kiểu nén của file không hợp lệ.");
            }

            // Blobs are content-addressed: a hash beginning ab12 must live at files/ab/12/
            // followed by the full hash, or under files/zstd/ keyed by the compressed hash when
            // one is given.
            var expected = $"files/{file.Sha256[..2]}/{file.Sha256.Substring(2, 2)}/{file.Sha256}";
            var expectedCompressed = file.CompressedSha256 is null
                ? null
                : $"files/zstd/{file.CompressedSha256[..2]}/{file.CompressedSha256.Substring(2, 2)}/{file.CompressedSha256}";
            if (file.Url != expected &&
                (expectedCompressed is null || file.Url != expectedCompressed))
            {
                throw new InvalidDataException("URL blob không khớp hash trong manifest.");
            }

            PathSecurity.ValidateRelativePath(file.Path);
            // The prefix checks ignore case, so a differently cased folder name cannot bring
            // player state into a release.
            if (file.Path.StartsWith(".launcher/", StringComparison.OrdinalIgnoreCase) ||
                file.Path.StartsWith("Accounts/", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Manifest không được chứa trạng thái riêng của người chơi.");
            }

            // Checked sums throw OverflowException on extreme sizes instead of wrapping around.
            total = checked(total + file.Size);
            compressedTotal = checked(compressedTotal + file.Csize);
        }

        PathSecurity.ValidateUniquePaths(manifest.Files.Select(e => e.Path));
        // The path match is case-sensitive, and the executable must have a non-zero size.
        if (!manifest.Files.Any(e => e.Path == "Bin64/Game.exe" && e.Size > 0))
            throw new InvalidDataException("Manifest thiếu file game bắt buộc.");
    }

    private static bool IsHash(string value) => value is not null &&
        Regex.IsMatch(value, "\\A[a-f0-9]{64}\\z");

    public static T Parse<T>(byte[] bytes)
    {
        using var document = JsonDocument.Parse(bytes);
        // This runs before binding because case-insensitive binding would otherwise settle
        // silently on one of two keys such as size and Size.
        RejectDuplicateProperties(document.RootElement);
        // A JSON null root throws instead of returning null.
        return JsonSerializer.Deserialize<T>(document.RootElement, ManifestJson.Options) ??
            throw new InvalidDataException("JSON rỗng.");
    }

    private static void RejectDuplicateProperties(JsonElement value)
    {
        if (value.ValueKind == JsonValueKind.Object)
        {
            // Names are compared ignoring case, so {"size":1,"Size":2} is rejected at any depth;
            // arrays are walked so that objects inside them are checked too.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in value.EnumerateObject())
            {
                if (!names.Add(property.Name))
                    throw new InvalidDataException("JSON có trường trùng hoặc khác chữ hoa/thường.");
                RejectDuplicateProperties(property.Value);
            }
        }
        else if (value.ValueKind == JsonValueKind.Array)
        {
            foreach (var child in value.EnumerateArray())
                RejectDuplicateProperties(child);
        }
    }
}
