using System;
using System.Windows.Forms;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Core.Helpers;
using EvriLix.Core.Registry;

namespace EvriLix.SysTray
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // TrayApp holds the single-instance mutex and runs the WinForms loop of the tray context.
            var trayApp = new TrayApp();
            bool restart = false;
            trayApp.RequestRestart += (s, e) => restart = true;
            Environment.ExitCode = trayApp.Main(args);

            // A restart asked by the app starts the tray again once Main has released the mutex.
            if (restart)
            {
                ProcessStartHelper.StartProcess(ApplicationSettings.SysTrayAppPath);
            }
        }
    }
}
