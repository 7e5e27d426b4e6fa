/*
 * Starts, stops or restarts the update service by running the updater launcher elevated with a
 * matching flag, and reports success only when it exits with code 0.
 */
using EvriLix.SysTray.Services.Update.Enums;
using EvriLix.SysTray.Utils;
using EvriLix.SystemBase.Utils;
using System.Diagnostics;
using System.Threading.Tasks;

namespace EvriLix.SysTray.Services.Update.ServiceController
{
    [AppScope(Scope.Singleton)]
    public class MelranexUpdateServiceController : IMelranexUpdateServiceController
    {
        public async Task<bool> ControlUpdateService(UpdateServiceAction action)
        {
            // The launcher's assembly path with its extension swapped, so "X.dll" becomes "X.exe";
            // it is not run unless its signature verifies.
            var launcherPath = System.IO.Path.ChangeExtension(typeof(EvriLix.UpdaterLauncher.Launcher).Assembly.Location, ".exe");
            if (!AssemblySignatureValidator.VerifySignature(launcherPath))
            {
                return false;
            }
            
            // Any action other than Stop or Restart, Start included, passes "--start".
            var actionStr = action switch
            {
                UpdateServiceAction.Stop => "--stop",
                UpdateServiceAction.Restart => "--restart",
                _ => "--start",
            };

            // The runas verb with shell execution asks Windows for elevation; if the user
            // declines, Process.Start throws to the caller.
            var processStartInfo = new ProcessStartInfo(
                    fileName: launcherPath,
                    arguments: actionStr)
            {
                UseShellExecute = true,
                Verb = "runas",
            };

            var process = Process.Start(processStartInfo);
            
            if (process is null)
            {
                return false;
            }
            
            // WaitForExit blocks, so it runs on a pool thread while this method awaits.
            await Task.Run(process.WaitForExit);
            return process.ExitCode == 0;
        }
    }
}
