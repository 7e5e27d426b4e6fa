/*
 * Passes the authentication service's status through, except that RequestOrg becomes Authenticated
 * when the current user's organization role is Admin.
 */
using System.Threading.Tasks;

using Melranex.Communication.Ipc.Annotations;

using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;

namespace Melranex.Authentication.Services {
  public class AuthenticationStatusService : IGrpcService<IAuthenticationStatusService>, IAuthenticationStatusService {
    private readonly IAuthenticationService _authenticationService;
    private readonly CurrentUser             _currentUser;

    public AuthenticationStatusService(IAuthenticationService authenticationService, CurrentUser currentUser) {
      _authenticationService = authenticationService;
      _currentUser = currentUser;
    }

    public async Task<AuthenticationStatusEnum> GetAuthenticationStatus() {
      AuthenticationStatusEnum status = await _authenticationService.GetAuthenticationStatus();

      // A missing user or organization user makes the null-conditional chain yield null, which is
      // not Admin, so RequestOrg is returned unchanged.
      if (status == AuthenticationStatusEnum.RequestOrg && _currentUser.User?.OrganizationUser?.Role == AclEnum.Admin) {
        return AuthenticationStatusEnum.Authenticated;
      }

      // Every status other than RequestOrg is returned as the service gave it, whatever the role.
      return status;
    }
  }
}
