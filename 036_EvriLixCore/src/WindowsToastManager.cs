/*
 * Routes Windows toast activations to handlers. InitializeToastManager subscribes to the
 * activation event and clears any toast still in history under the update tag. Each activation's
 * argument string is parsed into key/value pairs, and its "action" value picks the first injected
 * handler whose CanHandle accepts it. That handler then receives the whole dictionary. Dispose
 * unsubscribes. Failures on these paths are reported as warnings and not rethrown.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.Core;

internal sealed class WindowsToastManager(
	IExceptionHandler<WindowsToastManager> exceptionHandler,
	IWindowsToastHandler[] toastHandlers,
	ILogger<WindowsToastManager> logger,
	IAppPathResolver appPathResolver
) : IWindowsToastManager, IDisposable
{
	private const string ICON_NAME = "Resources\\toast.png";

	#region IWindowsToastManager

	public void InitializeToastManager()
	{
		try
		{
			ToastNotificationManagerCompat.OnActivated += OnMessageReceived;
			// WindowsToastNotifier puts this tag on its update and crash toasts, so this removes
			// any of those still listed in the notification history when the manager starts.
			ToastNotificationManagerCompat.History.Remove("evrilix_update_tag");
		}
		catch (System.Exception ex)
		{
			exceptionHandler.HandleAsWarning(ex, "Error during initialization of toast manager");
		}
	}

	#endregion IWindowsToastManager

	#region IDisposable

	public void Dispose()
	{
		try
		{
			ToastNotificationManagerCompat.OnActivated -= OnMessageReceived;
		}
		catch (System.Exception ex)
		{
			exceptionHandler.HandleAsWarning(ex, "Failure during removing toast manager event");
		}
	}

	#endregion IDisposable

	/// <summary>
	/// This is async void because it is an event handler. The outer catch also covers exceptions
	/// from the awaited handler, which would otherwise escape the void method unreported.
	/// </summary>
	private async void OnMessageReceived(ToastNotificationActivatedEventArgsCompat e)
	{
		try
		{
			// A toast activated without any argument string has no action to dispatch, so it is
			// ignored silently.
			if (string.IsNullOrEmpty(e.Argument))
			{
				return;
			}

			if (!this.TryParseToastArguments(e.Argument, out Dictionary<string, string>? result))
			{
				return;
			}

			// The action key is required: every toast the notifier builds sets it on both the body
			// and its buttons.
			if (!result.TryGetValue("action", out string? actionType))
			{
				logger.LogInformation("Missing toast action argument, early return.");
				return;
			}

			// The order of the injected array decides overlaps. The first handler whose CanHandle
			// returns true wins, and later ones that also accept the same action are never called.
			IWindowsToastHandler? handler = toastHandlers.FirstOrDefault(t => t.CanHandle(actionType));

			if (handler == null)
			{
				logger.LogWarning("Unknown toast type: action type - {ActionType}.", actionType);
				return;
			}

			// The handler gets every parsed pair, not only the action, so it can read any extra
			// arguments a toast carried.
			await handler.Handle(result);
		}
		catch (System.Exception ex)
		{
			exceptionHandler.HandleAsWarning(ex, "Windows toast action failed.");
		}
	}

	/// <summary>
	/// Converts ToastArguments into a plain dictionary. For example, a body built with
	/// AddArgument("action", "open") yields one entry, action → open. A string that fails to parse
	/// is reported as a warning, sets result to null and returns false.
	/// </summary>
	private bool TryParseToastArguments(string argument, [NotNullWhen(true)] out Dictionary<string, string>? result)
	{
		try
		{
			result = ToastArguments.Parse(argument).ToDictionary(pair => pair.Key, pair => pair.Value);
			return true;
		}
		catch (System.Exception ex)
		{
			exceptionHandler.HandleAsWarning(ex, "Failed parsing toast arguments.");
			result = null;
			return false;
		}
	}

	// Reset the Toast Icon location
	private void OverrideToastIcon()
	{
		try
		{
			Type type = typeof(ToastNotificationManagerCompat);

			RuntimeHelpers.RunClassConstructor(type.TypeHandle);

			Type? win32AppInfoType = type.Assembly.GetType(type.Namespace + ".Win32AppInfo");
			if (win32AppInfoType == null)
			{
				logger.LogWarning("Toast workaround. Couldn't find Win32AppInfo");
				return;
			}

			object? win32AppInfoGet = win32AppInfoType.GetMethod("Get")?.Invoke(null, Array.Empty<object?>());
			string? toastIconPath = win32AppInfoType.GetProperty("IconPath")?.GetValue(win32AppInfoGet) as string;

			if (string.IsNullOrEmpty(toastIconPath))
			{
				logger.LogWarning("Toast workaround. Couldn't get the generated icon path.");
				return;
			}

			string iconPath = appPathResolver.GetPathRelativeToVersionFolder(ICON_NAME);

			File.Delete(toastIconPath);
			File.Copy(iconPath, toastIconPath);
		}
		catch (System.Exception ex)
		{
			exceptionHandler.HandleAsWarning(ex, "Unable to apply Windows Notification Toast workaround");
		}
	}
}
