using System.Threading.Tasks;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.UserSession;

namespace EvriLix.Organization.Services
{
    public partial class UserOrganizationManager
    {
        /// <summary>
        /// Copies the organization membership of the freshly fetched user onto the session user,
        /// then sends the updated user to the app, which applies it through SendUserUpdate.
        /// </summary>
        public async Task SetUserOrganization(User user)
        {
            var currentUser = _currentUser.User;
            currentUser.OrganizationUser = user.OrganizationUser;
            currentUser.OrganizationKey = user.OrganizationKey;
            currentUser.OrganizationSettings = user.OrganizationSettings;
            currentUser.OrganizationInvites = user.OrganizationInvites;
            _currentUser.OnUserUpdated(currentUser);
            await _communicationService.SendMessage(new ProxyMessage(AppMessageTypeEnum.SendUserUpdate, currentUser, false));
        }
    }
}
