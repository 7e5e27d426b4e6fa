/*
 * When the options ask for the crash handler, flushes pending bug reports for up to three seconds,
 * then asks the lazily resolved restarter for a restart tagged PostCrash, adding PostOutOfMemory
 * when an out-of-memory exception appears anywhere in the exception chain.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Exceptions;

public class CrashHandler : ISubHandler
{
    private static readonly TimeSpan _reportFlushTimeout = TimeSpan.FromSeconds(3);

    private readonly Lazy<IAppRestarter> _appRestarter;
    private readonly IBugsnagErrorLogger _bugsnagLogger;

    public CrashHandler(Lazy<IAppRestarter> appRestarter, IBugsnagErrorLogger bugsnagLogger)
    {
        _appRestarter = appRestarter;
        _bugsnagLogger = bugsnagLogger;
    }

    public void Handle(Exception exception, ExceptionHandlerOptions options)
    {
        if (!options.ShowCrashHandler)
        {
            return;
        }

        // Every exception from flushing or restarting is caught and dropped, so this sub-handler
        // does not throw back into the dispatcher.
        try
        {
            _bugsnagLogger.FlushReports(_reportFlushTimeout);
            _appRestarter.Value.RequestRestartPostError([
                "PostCrash",
                .. IsOutOfMemory(exception) ? new[] { "PostOutOfMemory" } : []
            ]);
        }
        catch
        {
        }
    }

    private static bool IsOutOfMemory(Exception exception)
    {
        // AggregateException children are searched, and other exceptions follow their
        // InnerException chain; for example, a wrapper whose inner exception is
        // OutOfMemoryException yields true.
        return exception switch
        {
            OutOfMemoryException => true,
            AggregateException aggregateException => aggregateException.InnerExceptions.Any(IsOutOfMemory),
            { InnerException: { } innerException } => IsOutOfMemory(innerException),
            _ => false
        };
    }
}
