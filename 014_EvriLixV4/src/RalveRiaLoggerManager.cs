/*
 * Routes the ralveria library's log output into Microsoft.Extensions.Logging. Initialize registers
 * a sink built on a factory logger at a fixed Debug level, and Shutdown tears it down only after
 * an Initialize that got that far. The sink tags each forwarded message with the library's thread
 * id as a scope property.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.V4;

internal class RalveRiaLoggerManager : IRalveRiaLoggerManager
{
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILoggerScopeContext _loggerScopeContext;

    private bool _isInitialized;

    public RalveRiaLoggerManager(ILoggerFactory loggerFactory, ILoggerScopeContext loggerScopeContext)
    {
        _loggerFactory = loggerFactory;
        _loggerScopeContext = loggerScopeContext;
    }

    public void Initialize()
    {
        ralveria.Logger
            .Initialize(
                new RalveRiaLoggerSink(_loggerFactory.CreateLogger(AppConstants.RALVERIA_LOGGER_NAME), _loggerScopeContext),
                GetMinLogLevel()
            )
            .EnsureSuccess();
        // Set only after the Initialize call chain returns, so Shutdown skips the library call if
        // initialization did not get that far.
        _isInitialized = true;
    }

    public void Shutdown()
    {
        if (!_isInitialized)
        {
            return;
        }

        // Cleared before the library shutdown call, so a repeated Shutdown returns early even if
        // this one throws.
        _isInitialized = false;
        ralveria.Logger.Shutdown().EnsureSuccess();
    }

    private static ralveria.LoggerLevel GetMinLogLevel()
    {
        // Fixed at Debug regardless of any configuration.
        return ralveria.LoggerLevel.Debug;
    }
}

internal class RalveRiaLoggerSink : ralveria.LoggerSink
{
    private readonly ILogger _logger;
    private readonly ILoggerScopeContext _loggerScopeContext;

    public RalveRiaLoggerSink(ILogger logger, ILoggerScopeContext loggerScopeContext)
    {
        _logger = logger;
        _loggerScopeContext = loggerScopeContext;
    }

    public override void Log(ralveria.LoggerLevel level, long threadId, long timestamp, string message)
    {
        // The scope lasts only for this one log call, and the thread id is the one the library
        // passes in.
        using var x = _loggerScopeContext.PushProperty("unmanaged-thread-id", threadId);
        _logger.Log(level.ToLogLevel(), message);
    }
}
