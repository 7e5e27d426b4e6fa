using System.Threading.Tasks;

using EvriLix.Core.Contracts.Authentication;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.SystemBase.Utils;

namespace Melranex.Authentication.Services.AuthChainHandlers {
  [AppScope(Scope.Instance, true, AppUsing.Tray)]
  public class TemporaryRedirectChainHandler : IChainHandler {
    private readonly IAuthenticationService _authenticationService;

    public TemporaryRedirectChainHandler(IAuthenticationService authenticationService) {
      _authenticationService = authenticationService;
    }

    /// <summary>
    /// Position of this step in the start-up chain.
    /// </summary>
    public int OrderNo => 200;

    public bool Handle() {
      // Starts automatic sign-in without awaiting it, as the other handlers start theirs; true is
      // always returned, so the chain continues whether or not sign-in succeeds.
      _authenticationService.AutomaticUserAuthentication();

      return true;
    }
  }
}
