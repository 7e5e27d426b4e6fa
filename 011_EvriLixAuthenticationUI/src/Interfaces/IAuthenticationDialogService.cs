/*
 * Declares showing the master-password confirmation dialog and awaiting the Result it yields.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.AuthenticationUI.Interfaces
{
    public interface IAuthenticationDialogService
    {
        Task<Result> ShowConfirmMasterPassword();
    }
}
