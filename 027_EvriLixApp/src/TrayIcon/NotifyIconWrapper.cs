/*
 * Wraps a WinForms tray icon: it shows the icon with the default image and name, forwards left and
 * right clicks to callbacks, and lets callers replace the tooltip and the icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Resources.Pictures;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.App.TrayIcon;

public sealed class NotifyIconWrapper : IDisposable
{
  private readonly NotifyIcon _notifyIcon = new NotifyIcon();
  private bool _disposed;

  public NotifyIconWrapper()
  {
    using var stream = new System.IO.MemoryStream(Images.tray_icon);
    _notifyIcon.Icon = new Icon(stream);
    _notifyIcon.Visible = true;
    _notifyIcon.Text = "EvriLix";
    _notifyIcon.MouseClick += HandleMouseDown;
  }

  /// <summary>
  /// Both callbacks are required, so the wrapper cannot be created without setting them in its
  /// initializer.
  /// </summary>
  public required Action OnLeftClicked { get; init; }

  public required Action OnRightClicked { get; init; }

  public void SetToolTip(string text) => _notifyIcon.Text = text;

  /// <summary>
  /// Clicks with any other mouse button, such as the middle button, are ignored.
  /// </summary>
  private void HandleMouseDown(object sender, MouseEventArgs e)
  {
    if (e.Button == MouseButtons.Left)
      OnLeftClicked();

    if (e.Button == MouseButtons.Right)
      OnRightClicked();
  }

  /// <summary>
  /// The image bytes come from the state's tray icon mapping and replace the current icon.
  /// </summary>
  public void ChangeTrayIcon(AppState state)
  {
    using var stream = new System.IO.MemoryStream(state.ToTrayIcon());
    _notifyIcon.Icon = new Icon(stream);
  }

  public void Dispose()
  {
    // Calls after the first one do nothing.
    if (_disposed)
      return;

    _notifyIcon.Dispose();
    _notifyIcon.MouseClick -= HandleMouseDown;
    _disposed = true;
  }
}
