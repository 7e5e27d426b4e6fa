using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// Service for OAuth login or registration by external browser
/// </summary>
public interface IOAuthService
{
    /// <summary>
    /// Starts the login flow
    /// </summary>
    Task<bool> BeginLoginFlow(CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Starts the register flow
    /// </summary>
    Task<bool> BeginRegisterFlow(CancellationToken cancellationToken = default);

    /// <summary>
    /// Finalizes the OAuth flow
    /// </summary>
    Task FinalizeOAuthFlow(string exchangeToken, CancellationToken cancellationToken = default);
}
