/*
 * Subscribes at construction to the runtime's unobserved-task-exception event and reports each
 * exception not yet observed as fatal, with a bug report but no crash handler or notification.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Core;

internal class UnobservedTaskExceptionsWatcher
{
	public UnobservedTaskExceptionsWatcher(IExceptionHandler<UnobservedTaskExceptionsWatcher> exceptionHandler)
	{
		this._exceptionHandler = exceptionHandler;
		TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
	}

	private readonly IExceptionHandler<UnobservedTaskExceptionsWatcher> _exceptionHandler;

	private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
	{
		if (e.Observed)
		{
			return;
		}

		this._exceptionHandler.Handle(e.Exception, new()
		{
			DisplayMessage = "Unobserved task exception",
			SendBugReport = true,
			Severity = ExceptionSeverity.Fatal,
			ShowCrashHandler = false,
			ShowNotification = false,
		});

		// Marking the exception observed after reporting it tells the runtime it has been handled.
		e.SetObserved();
	}
}
