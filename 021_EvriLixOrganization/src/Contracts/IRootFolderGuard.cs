/*
 * Contract for one async step with no result, run by MasterPasswordEnteredHandler after the master
 * password is entered.
 */
using System.Threading.Tasks;

namespace EvriLix.Organization.Contracts
{
    public interface IRootFolderGuard
    {
        Task EnsureRootFolderForOrganizationUser();
    }
}
