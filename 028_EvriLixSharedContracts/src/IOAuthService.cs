/*
 * Begins login or registration flows, each returning a boolean, and finalizes the flow with an
 * exchange token.
 */
namespace EvriLix.Shared.Contracts;

public interface IOAuthService
{
    Task<bool> BeginLoginFlow(CancellationToken cancellationToken = default);

    Task<bool> BeginRegisterFlow(CancellationToken cancellationToken = default);

    Task FinalizeOAuthFlow(string exchangeToken, CancellationToken cancellationToken = default);
}
