/*
 * Appends timestamped, leveled startup entries to a local log file and never lets a logging
 * failure escape. Each entry is built and scrubbed of password, credential, authorization and
 * token values outside the lock. Rotation and the durable append then run under the instance's
 * lock. Current is a process-wide instance that uses the default folder.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace CynoRa.Core;

/// <summary>Small local startup recorder that captures the last stage reached during startup; tests inject a private directory.</summary>
public sealed class StartupDiagnostics
{
    /// <summary>
    /// Checked before each append, so the file can exceed 1 MiB by one entry; one older generation
    /// survives as startup.log.previous.
    /// </summary>
    private const long MaxBytes = 1024 * 1024;
    public static StartupDiagnostics Current { get; } = new();
    public string LogPath { get; }
    private readonly object _gate = new();
    /// <summary>
    /// Tags every entry from this instance, so separate runs appending to the same file can be told
    /// apart.
    /// </summary>
    private readonly string _sessionId = Guid.NewGuid().ToString("N");

    public StartupDiagnostics(string? logDirectory = null)
    {
        // An explicit directory wins, then the WELNORO_LAUNCHER_LOG_DIR variable, then the per-user
        // local app-data folder.
        var folder = logDirectory ?? Environment.GetEnvironmentVariable("WELNORO_LAUNCHER_LOG_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            "CynoRa", "logs");
        LogPath = Path.Combine(folder, "startup.log");
    }

    public void Info(string stage, string? message = null) => Write("INFO", stage, message, null);
    public void Failure(string stage, Exception exception, string? message = null)
    {
        // This check sits outside Write's catch, so a null exception throws to the caller, while
        // every other failure is swallowed.
        ArgumentNullException.ThrowIfNull(exception);
        Write("ERROR", stage, message, exception);
    }

    private void Write(string level, string stage, string? message, Exception? exception)
    {
        try
        {
            // This runs inside the try, so a blank stage drops the entry silently instead of
            // throwing.
            if (string.IsNullOrWhiteSpace(stage)) throw new ArgumentException("Diagnostic stage is required.", nameof(stage));
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
            var issued = DateTimeOffset.UtcNow.ToString("O");
            var entry = new StringBuilder()
                .Append('[').Append(issued).Append("] ").Append(level)
                .Append(" session=").Append(_sessionId).Append(" stage=").Append(stage)
                .Append(" os=").Append(RuntimeInformation.OSDescription)
                .Append(" processArch=").Append(RuntimeInformation.ProcessArchitecture).AppendLine();
            // Only message and exception text are sanitized; the stage and header fields are
            // written as given.
            if (!string.IsNullOrWhiteSpace(message)) entry.Append("message=").Append(Sanitize(message)).AppendLine();
            if (exception is not null) entry.Append(Sanitize(exception.ToString())).AppendLine();

            lock (_gate)
            {
                RotateIfNeeded();
                // WriteThrough preserves the last stage even when WPF shutdown is hostile.
                using var stream = new FileStream(LogPath, FileMode.Append, FileAccess.Write,
                    FileShare.Read, 4096, FileOptions.WriteThrough);
                using var writer = new StreamWriter(stream, new UTF8Encoding(false), -1, leaveOpen: true);
                writer.Write(entry.ToString());
                writer.Flush();
                stream.Flush(flushToDisk: true);
            }
        }
        catch
        {
            // Diagnostics must never alter authentication or change the user's launch flow.
        }
    }

    private void RotateIfNeeded()
    {
        if (!File.Exists(LogPath) || new FileInfo(LogPath).Length < MaxBytes) return;
        File.Move(LogPath, LogPath + ".previous", overwrite: true);
    }

    private static string Sanitize(string value)
        => SensitiveValue.Replace(value, "$1=[redacted]");

    /// <summary>
    /// Matches a keyword, a colon or equals sign, and the value up to whitespace: "Token: abc123"
    /// becomes "Token=[redacted]", keeping the keyword's case but normalizing the separator. After
    /// authorization the value is a scheme word, a space and the credential, and both are redacted.
    /// </summary>
    private static readonly Regex SensitiveValue = new(
        @"(?i)\b(password|credential|authorization|token)\s*[:=]\s*(?:(?<=authorization\s*[:=]\s*)[\w-]+[ \t]+)?[^\s\r\n]+",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);
}
