using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Internal;
using EvriLix.Logging.Constants;
using Melranex.Common.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Services;

internal class RalveRiaLoggerInitializer : INLCoreLoggerInitializer
{
    private RalveRiaLogger _loggerInstance;

    public void Initialize()
    {
        // As RalveRia.dll is native, no reliable way to build the log path is available.
        // The path needs to be transferred (or built) in C#, on the C# side.

        const bool createArchiveFiles = false;
        // Archive files are turned off, so the native log stays a single file.
        NlloggerInterface.Initialize(RalveRiaLoggerConstants.RALVERIA_LOG_FILE, createArchiveFiles);
        _loggerInstance = new RalveRiaLogger();
    }

    public ILogService GetLogger()
    {
        // Lazy fallback so the logger works even if Initialize was never called. Calling it again
        // re-initializes the native log.
        if (_loggerInstance == null)
        {
            Initialize();
        }

        return _loggerInstance;
    }
}
