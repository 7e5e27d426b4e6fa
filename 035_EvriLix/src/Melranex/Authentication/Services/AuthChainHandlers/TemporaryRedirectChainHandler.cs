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

    public async Task<bool> Handle() {
      // Attempts automatic sign-in; its outcome is ignored and true is always returned, so the
      // chain continues whether or not sign-in succeeded.
      await _authenticationService.AutomaticUserAuthentication();

      return true;
    }
  }
}
