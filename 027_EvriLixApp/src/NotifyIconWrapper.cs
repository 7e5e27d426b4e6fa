/*
 * Shows the application's tray icon, sends left and right mouse releases to caller-supplied
 * actions, and lets callers swap its tooltip and image. The constructor also starts a background
 * loop. Once a second, for up to 30 seconds, it searches the current user's NotifyIconSettings
 * registry entries for the one whose executable path matches this process, and sets that entry's
 * IsPromoted value to 1. Dispose cancels that loop before releasing the icon.
 */
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.App
{
	public sealed class NotifyIconWrapper : IDisposable
	{
		private const string NotifyIconSettingsPath = "Control Panel\\NotifyIconSettings";
		private const string ExecutablePathValue = "ExecutablePath";
		private const string IsPromotedValue = "IsPromoted";
		/// <summary>
		/// Polling every 1 s against a 30 s deadline gives about 30 registry scans before the
		/// warning is logged.
		/// </summary>
		private static readonly TimeSpan PromotionPollInterval = TimeSpan.FromSeconds(1);
		private static readonly TimeSpan PromotionTimeout = TimeSpan.FromSeconds(30);
		private readonly System.Windows.Forms.NotifyIcon _notifyIcon = new();
		private readonly CancellationTokenSource _promotionCancellation = new();
		private readonly ILogger<NotifyIconWrapper> _logger;
		private bool _disposed;

		public NotifyIconWrapper(ILogger<NotifyIconWrapper> logger)
		{
			_logger = logger;
			using var iconImage = new MemoryStream(Images.tray_icon);
			_notifyIcon.Icon = new(iconImage);
			_notifyIcon.Visible = true;
			SetToolTip("EvriLix");
			_notifyIcon.MouseUp += HandleMouseUp;
			// The task is discarded on purpose. PromoteTrayIconAsync catches its own exceptions,
			// so failures show up only as log warnings.
			_ = PromoteTrayIconAsync(_promotionCancellation.Token);
		}

		/// <summary>
		/// Both actions must be set in the object initializer; HandleMouseUp calls them without
		/// null checks.
		/// </summary>
		public required Action OnLeftClicked { get; init; }
		public required Action OnRightClicked { get; init; }

		public void SetToolTip(string text)
		{
			_notifyIcon.Text = text;
		}

		/// <summary>
		/// Left and right are tested separately; middle and other buttons do nothing.
		/// </summary>
		private void HandleMouseUp(object? sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				OnLeftClicked();
			}

			if (e.Button == MouseButtons.Right)
			{
				OnRightClicked();
			}
		}

		public void ChangeTrayIcon(AppState state)
		{
			using var iconImage = new MemoryStream(state.ToTrayIcon());
			_notifyIcon.Icon = new(iconImage);
		}

		private async Task PromoteTrayIconAsync(CancellationToken cancellationToken)
		{
			try
			{
				var deadline = DateTime.UtcNow + PromotionTimeout;
				while (DateTime.UtcNow < deadline)
				{
					if (TryPromoteTrayIcon())
					{
						return;
					}

					// When Dispose cancels the token, this delay throws
					// OperationCanceledException, which ends the loop silently.
					await Task.Delay(PromotionPollInterval, cancellationToken);
				}

				_logger.LogWarning("Tray icon was not promoted: Explorer registered no notification icon entry for this process");
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exception)
			{
				_logger.LogWarning(exception, "Tray icon was not promoted");
			}
		}

		private bool TryPromoteTrayIcon()
		{
			// Returning false, here or below, does not stop the loop; the scan retries until the
			// deadline.
			var executablePath = Environment.ProcessPath;
			if (executablePath == null)
			{
				return false;
			}

			using var settings = Registry.CurrentUser.OpenSubKey(NotifyIconSettingsPath);
			if (settings == null)
			{
				return false;
			}

			foreach (var entryName in settings.GetSubKeyNames())
			{
				using var entry = settings.OpenSubKey(entryName);
				// Entries that cannot be opened or have no string ExecutablePath are skipped.
				if (entry?.GetValue(ExecutablePathValue) is not string entryExecutablePath)
				{
					continue;
				}

				// Stored paths go through ExpandKnownFolderPath before the case-insensitive
				// comparison with the process path.
				var fullEntryExecutablePath = FileSystemHelper.ExpandKnownFolderPath(entryExecutablePath);
				if (!string.Equals(fullEntryExecutablePath, executablePath, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				// A DWORD reads back as a boxed int, so this matches only an existing value of 1.
				// In that case nothing is written.
				if (entry.GetValue(IsPromotedValue) is 1)
				{
					return true;
				}

				// The key is reopened writable only after a match. If that fails, false lets the
				// next poll try again.
				using var writableEntry = settings.OpenSubKey(entryName, writable: true);
				if (writableEntry == null)
				{
					return false;
				}

				writableEntry.SetValue(IsPromotedValue, 1, RegistryValueKind.DWord);
				_logger.LogInformation("Promoted the tray icon out of the taskbar overflow");
				return true;
			}

			return false;
		}

		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}
			// Cancelling first wakes a pending Task.Delay before the token source is disposed.
			_promotionCancellation.Cancel();
			_promotionCancellation.Dispose();
			_notifyIcon.Dispose();
			_notifyIcon.MouseUp -= HandleMouseUp;
			_disposed = true;
		}
	}
}
