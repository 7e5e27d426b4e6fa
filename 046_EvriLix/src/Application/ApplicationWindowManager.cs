using System;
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
    /// user is prepared. The shell is taken lazily: its tree (the side bar's locker initializer) takes
    /// this manager.
    /// </summary>
    [AppScope(Scope.SingleInstance, registerAsInterface: true, appUsing: AppUsing.EvriLix)]
    public class ApplicationWindowManager : IApplicationWindowManager
    {
        private readonly IWindowManager _windowManager;
        private readonly Lazy<ShellViewModel> _shellViewModel;
        private readonly CurrentUser _currentUser;
        private readonly IMelranexLogger _logger;

        public ApplicationWindowManager(IWindowManager windowManager, Lazy<ShellViewModel> shellViewModel, CurrentUser currentUser, IMelranexLogger logger)
        {
            _windowManager = windowManager;
            _shellViewModel = shellViewModel;
            _currentUser = currentUser;
            _logger = logger;
        }

        public Task StartApp(LaunchArguments launchArguments) => _windowManager.ShowWindowAsync(_shellViewModel.Value);

        public void BringToFront() => _shellViewModel.Value.BringToFront();

        public Task ExecuteCommand(LockerInitializationAction lockerAction)
        {
            if (!_currentUser.IsAuthenticated)
            {
                _shellViewModel.Value.NextActionArguments = lockerAction;
                return Task.CompletedTask;
            }

            return _shellViewModel.Value.Initialize(lockerAction);
        }

        /// <summary>
        /// A later launch without a locker action brings the running window back.
        /// </summary>
        public Task ExecuteCommand(LaunchArguments launchArguments)
        {
            _shellViewModel.Value.ShowActiveWindow(shouldRestore: true);
            return Task.CompletedTask;
        }

        public Task UpdateMfaStatus() => _shellViewModel.Value.UpdateMfaStatus();

        public Task HandleErrorState(LaunchArguments launchArguments)
        {
            _logger.Error("The application was launched with invalid arguments");
            _shellViewModel.Value.ShowActiveWindow(shouldRestore: true);
            return Task.CompletedTask;
        }
    }
}
