/*
 * Declares four parameterless screen-activation operations, each returning a Task so callers can
 * await them.
 */
namespace EvriLix.Data.Client.Contracts
{
    using System.Threading.Tasks;

    public interface IAuthScreenActivator
    {
        Task ActivateCreateMasterPasswordScreen();

        Task ActivateLockingInProgressScreen();

        Task ActivateLoggingOutProgressScreen();

        Task ActivateSettingUpAppScreen();
    }
}
