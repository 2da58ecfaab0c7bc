/*
 * Forwards Velopack's log calls into StartupDiagnostics, as a failure when an exception is
 * attached and as info otherwise.
 */
using Velopack.Logging;

namespace CynoRa.Core;

public sealed class VelopackStartupLogger : IVelopackLogger
{
    private readonly StartupDiagnostics diagnostics;

    public VelopackStartupLogger(StartupDiagnostics diagnostics) => this.diagnostics = diagnostics;

    public void Log(VelopackLogLevel logLevel, string? message, Exception? exception)
    {
        // The level's enum name, lowercased, follows the velopack- prefix, giving one stage per
        // level.
        var stage = $"velopack-{logLevel.ToString().ToLowerInvariant()}";
        if (exception is null) diagnostics.Info(stage, message);
        else diagnostics.Failure(stage, exception, message);
    }
}
