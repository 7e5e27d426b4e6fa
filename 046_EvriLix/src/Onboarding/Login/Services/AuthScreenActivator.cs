/*
 * Brings up onboarding screens on request: one for creating a master password and three loading
 * states (locking, logging out, setting up). Each method gives MethodHelper.Execute two things and
 * awaits it: a lambda calling the matching view model's show method, and a callback that logs an
 * exception under a message naming the screen. There is no shared state beyond the injected logger
 * and view models.
 */
using EvriLix.Data.Client.Contracts;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Onboarding.MasterPassword.ViewModels;
using EvriLix.OnboardingUI.ViewModels.Loading;
using System.Threading.Tasks;
using EvriLix.Core.Functional.Helpers;

namespace EvriLix.Onboarding.Login.Services
{
    public class AuthScreenActivator : IAuthScreenActivator
    {
        private readonly IMelranexLogger _logger;
        private readonly CreateMasterPasswordViewModel _createMasterPasswordViewModel;
        private readonly LoadingViewModel _loadingViewModel;

        public AuthScreenActivator(
            IMelranexLogger logger,
            CreateMasterPasswordViewModel createMasterPasswordViewModel,
            LoadingViewModel loadingViewModel)
        {
            _logger = logger;
            _createMasterPasswordViewModel = createMasterPasswordViewModel;
            _loadingViewModel = loadingViewModel;
        }

        public async Task ActivateCreateMasterPasswordScreen()
        {
            await MethodHelper.Execute(
                () => _createMasterPasswordViewModel.ShowOnCreate(),
                (ex) =>
                {
                    _logger.Error($"Failed activating create master password screen screen.", ex);
                });
        }

        /// <summary>
        /// Locking, logging out and setting up all go through the one injected LoadingViewModel
        /// instance; only the show method called differs.
        /// </summary>
        public async Task ActivateLockingInProgressScreen()
        {
            await MethodHelper.Execute(
                () => _loadingViewModel.ShowLockingInProgress(),
                (ex) =>
                {
                    _logger.Error($"Failed activating locking in progress screen.", ex);
                });
        }

        public async Task ActivateLoggingOutProgressScreen()
        {
            await MethodHelper.Execute(
                () => _loadingViewModel.ShowLoggingOutProgress(),
                (ex) =>
                {
                    _logger.Error($"Failed activating logging out in progress screen.", ex);
                });
        }

        public async Task ActivateSettingUpAppScreen()
        {
            await MethodHelper.Execute(
                () => _loadingViewModel.ShowSettingUpApp(),
                (ex) =>
                {
                    _logger.Error($"Failed activating setting up app screen.", ex);
                });
        }
    }
}
