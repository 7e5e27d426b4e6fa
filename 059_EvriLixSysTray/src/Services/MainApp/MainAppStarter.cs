/*
 * Launches the main app only after its signature at ApplicationSettings.MainAppPath is verified,
 * and throws if verification fails. The parameterless Start passes a null path and
 * LockerSource.Other. That builds the arguments "" --systray --start --sourceOther, with the
 * source name appended right after --source and no space between them.
 */
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Data.Enums;
using EvriLix.SysTray.Services.MainApp.Contracts;
using EvriLix.SysTray.Utils;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.MainApp {
    [AppScope(lifetimeScope: true, appUsing: AppUsing.Launcher)]
    internal class MainAppStarter : IMainAppStarter {
        public void Start() {
            Start(null, LockerSource.Other);
        }

        public void Start(string lockerPath, LockerSource source) {
            var mainAppPath = ApplicationSettings.MainAppPath;

            if (!AssemblySignatureValidator.VerifySignature(mainAppPath)) {
                throw new System.Exception("Could not verify EvriLix app signature.");
            }

            ProcessStartHelper.StartProcess(mainAppPath, $"\"{lockerPath}\"" + " --systray" + " --start" + " --source" + $"{source}", true);
        }
    }
}
