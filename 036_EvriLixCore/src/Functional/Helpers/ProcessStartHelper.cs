using System.Diagnostics;

namespace EvriLix.Core.Functional.Helpers
{
    /// <summary>
    /// Starts programs, documents and links, and ends programs by name.
    /// </summary>
    public static class ProcessStartHelper
    {
        /// <summary>
        /// Through the shell by default, so a link or a settings page opens in the program that
        /// takes it.
        /// </summary>
        public static Process StartProcess(string fileName, string arguments = "", bool useShellExecute = true)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments ?? string.Empty) { UseShellExecute = useShellExecute });
        }

        /// <summary>
        /// Ends every running process of that name (the file name without ".exe").
        /// </summary>
        public static void KillProcessByName(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    process.Kill();
                }
            }
        }
    }
}
