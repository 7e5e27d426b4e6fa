/*
 * Passes a token to the ralveria session, checking the result with EnsureSuccess.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.V4;

using ralveria;

internal class RalveRiaTokenSetter : IRalveRiaTokenSetter
{
    public void SetToken(string token)
    {
        Session.SetToken(token).EnsureSuccess();
    }
}
