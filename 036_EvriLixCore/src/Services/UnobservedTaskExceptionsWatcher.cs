/*
 * Reports exceptions from faulted tasks that nobody awaited or read, passing them to the exception
 * handler once an instance has been created.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Core.Services;

/// <summary>
/// Class that listens for unobserved exceptions in tasks and handles them via <see cref="IExceptionHandler{T}"/>.
/// </summary>
internal class UnobservedTaskExceptionsWatcher
{
    private readonly IExceptionHandler<UnobservedTaskExceptionsWatcher> _exceptionHandler;

    public UnobservedTaskExceptionsWatcher(IExceptionHandler<UnobservedTaskExceptionsWatcher> exceptionHandler)
    {
        _exceptionHandler = exceptionHandler;
        // The handler is attached to a static event and never detached, so it stays registered for
        // the rest of the process.
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        if (e.Observed)
        {
            return;
        }

        _exceptionHandler.Handle(
            e.Exception,
            new ExceptionHandlerOptions
            {
                DisplayMessage = "Unobserved task exception",
                SendBugReport = true,
                Severity = ExceptionSeverity.Critical,
                ShowCrashHandler = false,
                ShowNotification = false
            }
        );

        // After the exception is logged as critical, with a bug report and no user-facing
        // notification, marking it observed tells the runtime it was handled.
        e.SetObserved();
    }
}
