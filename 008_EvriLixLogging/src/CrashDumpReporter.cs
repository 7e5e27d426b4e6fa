using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;

namespace EvriLix.Logging;

/// <summary>
/// Sends the crash dumps that Windows Error Reporting left for this program in its default local
/// dumps folder (%LOCALAPPDATA%\CrashDumps, files named "&lt;exe&gt;.&lt;pid&gt;.dmp"): one
/// unhandled Bugsnag report each, carrying what MinidumpParser reads from the dump, then deletes
/// the dump so it is sent once.
/// </summary>
internal class CrashDumpReporter : ICrashDumpReporter
{
    private static readonly string CRASH_DUMPS_DIRECTORY = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrashDumps");

    private readonly IBugsnagErrorLogger _bugsnagLogger;
    private readonly ILogger<CrashDumpReporter> _logger;

    public CrashDumpReporter(IBugsnagErrorLogger bugsnagLogger, ILogger<CrashDumpReporter> logger)
    {
        _bugsnagLogger = bugsnagLogger;
        _logger = logger;
    }

    public void ReportPendingCrashDumps()
    {
        var executableName = Path.GetFileName(Environment.ProcessPath);
        if (string.IsNullOrEmpty(executableName) || !Directory.Exists(CRASH_DUMPS_DIRECTORY))
        {
            return;
        }

        foreach (var dumpPath in Directory.GetFiles(CRASH_DUMPS_DIRECTORY, $"{executableName}.*.dmp"))
        {
            var dumpFileName = Path.GetFileName(dumpPath);
            try
            {
                var crashInfo = MinidumpParser.Parse(dumpPath);
                if (crashInfo != null)
                {
                    _bugsnagLogger.Unhandled(new CrashDumpException(
                        $"{crashInfo.ExceptionName} in {crashInfo.FaultingModuleFileName}", crashInfo, dumpFileName));
                }
                else
                {
                    _logger.LogWarning("Crash dump `{DumpFileName}` could not be read", dumpFileName);
                }

                File.Delete(dumpPath);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Reporting crash dump `{DumpFileName}` failed", dumpFileName);
            }
        }
    }
}
