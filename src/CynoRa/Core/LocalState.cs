/*
 * Keeps a thread-safe map from relative path to the size, modification ticks and SHA-256 last seen
 * for that file, saved as one JSON object. Load never fails on a missing file or bad JSON; it
 * starts empty instead.
 */
using System.IO;
using System.Text.Json;

namespace CynoRa.Core;

public sealed class LocalFileState
{
    public long Size { get; set; }
    public long MTimeTicks { get; set; }
    public string Sha256 { get; set; } = "";
}

public sealed class LocalState
{
    private readonly string _path;
    /// <summary>
    /// Keys compare ordinally, so paths that differ only in case are separate entries.
    /// </summary>
    private readonly Dictionary<string, LocalFileState> _entries;
    private readonly object _lock = new();

    private LocalState(string path, Dictionary<string, LocalFileState> entries)
    {
        _path    = path;
        _entries = entries;
    }

    public static LocalState Load(string path)
    {
        if (File.Exists(path))
        {
            try
            {
                var data = JsonSerializer.Deserialize<Dictionary<string, LocalFileState>>(File.ReadAllText(path));
                if (data != null)
                    return new LocalState(path, data);
            }
            catch (JsonException) { }
        }
        // A missing file, invalid JSON or a literal null all start from an empty map; read errors
        // other than JSON errors propagate.
        return new LocalState(path, new());
    }

    public bool TryGet(string relPath, out LocalFileState state)
    {
        lock (_lock) return _entries.TryGetValue(relPath, out state);
    }

    public void Set(string relPath, LocalFileState state)
    {
        lock (_lock) _entries[relPath] = state;
    }

    public void Remove(string relPath)
    {
        lock (_lock) _entries.Remove(relPath);
    }

    public void Save()
    {
        var dir = Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var tmp = _path + ".tmp";
        string json;
        // Only serialisation holds the lock, so updates made during the disk write are kept for
        // the next Save.
        lock (_lock) json = JsonSerializer.Serialize(_entries);
        File.WriteAllText(tmp, json);
        File.Move(tmp, _path, overwrite: true);
    }
}
