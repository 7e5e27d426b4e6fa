/*
 * Waits until the application's main window is active; returns at once if there is no main window
 * or it already is.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvriLix.OnboardingUI.Interfaces;

namespace EvriLix.OnboardingUI.Services {
    public class WindowWaitingService : IWindowWaitingService {
        public async Task WaitForWindowActive() {
            var mainWindow = System.Windows.Application.Current.MainWindow;
            if (mainWindow == null || mainWindow.IsActive) return;

            // Completion comes one second after the first Activated event.
            await Observable.FromEventPattern(
                handler => mainWindow.Activated += handler,
                handler => mainWindow.Activated -= handler
            ).FirstAsync().Delay(TimeSpan.FromSeconds(1));
        }
    }
}
