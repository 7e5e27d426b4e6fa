using System;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Windows;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Application.WindowSettings;

/// <summary>
/// The main app's window settings: the placement of the windows it opens, and, for the tray, the
/// foreground switch that only the app in front may make.
/// </summary>
[AppScope(Scope.Singleton, true)]
public class WindowSettingsService : IGrpcService<IWindowsSettingsGrpcService>, IWindowsSettingsGrpcService, IWindowSettingsService
{
  public ExpandoObject GetSettings(bool isLocationCenterOwner)
  {
    dynamic settings = new ExpandoObject();
    settings.WindowStartupLocation = isLocationCenterOwner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
    settings.Owner = System.Windows.Application.Current?.MainWindow;
    return settings;
  }

  public void SetForegroundWindow(IntPtr hWnd)
  {
    NativeSetForegroundWindow(hWnd);
  }

  [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
  [return: MarshalAs(UnmanagedType.Bool)]
  private static extern bool NativeSetForegroundWindow(IntPtr hWnd);
}
