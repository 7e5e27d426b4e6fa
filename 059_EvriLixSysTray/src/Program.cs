using System;
using System.Windows.Forms;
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
            Environment.ExitCode = new TrayApp().Main(args);
        }
    }
}
