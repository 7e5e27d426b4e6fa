/*
 * Turns the callback-based confirm-master-password view model into a single awaitable Result.
 */
using System.Threading.Tasks;
using EvriLix.AuthenticationUI.Interfaces;
using EvriLix.AuthenticationUI.ViewModels;
using EvriLix.Core.Functional;

namespace EvriLix.AuthenticationUI.Services
{
    public class AuthenticationDialogService : IAuthenticationDialogService
    {
        private readonly ConfirmMasterPasswordViewModel _confirmMasterPasswordViewModel;

        public AuthenticationDialogService(ConfirmMasterPasswordViewModel confirmMasterPasswordViewModel)
        {
            _confirmMasterPasswordViewModel = confirmMasterPasswordViewModel;
        }

        public async Task<Result> ShowConfirmMasterPassword()
        {
            var waiter = Waiter.Start<Result>();
            // The view model invokes this action with the validation Result on success, or with a
            // failed Result when it closes. The last await therefore yields that outcome rather
            // than anything ShowDialog returns.
            _confirmMasterPasswordViewModel.ContinueAction = waiter.Complete;
            await _confirmMasterPasswordViewModel.ShowDialog();
            return await waiter.Task;
        }
    }
}
