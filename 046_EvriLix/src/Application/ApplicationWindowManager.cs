using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Application.Interfaces;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Logging.Interfaces;
using EvriLix.Shell;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Application
{
    /// <summary>
    /// Shows the shell at start and hands it what later launches ask for. A locker action runs at
    /// once for a signed-in user; otherwise it waits in the shell's NextActionArguments until the
    /// user is prepared.
    /// </summary>
    [AppScope(Scope.SingleInstance, registerAsInterface: true, appUsing: AppUsing.EvriLix)]
    public class ApplicationWindowManager : IApplicationWindowManager
    {
        private readonly IWindowManager _windowManager;
        private readonly ShellViewModel _shellViewModel;
        private readonly CurrentUser _currentUser;
        private readonly IMelranexLogger _logger;

        public ApplicationWindowManager(IWindowManager windowManager, ShellViewModel shellViewModel, CurrentUser currentUser, IMelranexLogger logger)
        {
            _windowManager = windowManager;
            _shellViewModel = shellViewModel;
            _currentUser = currentUser;
            _logger = logger;
        }

        public Task StartApp(LaunchArguments launchArguments) => _windowManager.ShowWindowAsync(_shellViewModel);

        public void BringToFront() => _shellViewModel.BringToFront();

        public Task ExecuteCommand(LockerInitializationAction lockerAction)
        {
            if (!_currentUser.IsAuthenticated)
            {
                _shellViewModel.NextActionArguments = lockerAction;
                return Task.CompletedTask;
            }

            return _shellViewModel.Initialize(lockerAction);
        }

        /// <summary>
        /// A later launch without a locker action brings the running window back.
        /// </summary>
        public Task ExecuteCommand(LaunchArguments launchArguments)
        {
            _shellViewModel.ShowActiveWindow(shouldRestore: true);
            return Task.CompletedTask;
        }

        public Task UpdateMfaStatus() => _shellViewModel.UpdateMfaStatus();

        public Task HandleErrorState(LaunchArguments launchArguments)
        {
            _logger.Error("The application was launched with invalid arguments");
            _shellViewModel.ShowActiveWindow(shouldRestore: true);
            return Task.CompletedTask;
        }
    }
}
