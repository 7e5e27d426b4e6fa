/*
 * Contract with a single async operation that takes the session User and returns no result.
 */
using System.Threading.Tasks;
using EvriLix.Core.UserSession;

namespace EvriLix.Organization.Services
{
    public interface IUserOrganizationManager
    {
        Task SetUserOrganization(User user);
    }
}
