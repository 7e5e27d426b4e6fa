/*
 * Renewal reply that inherits every TokenResponse field and adds none.
 */
using EvriLix.Authentication.Models.Oauth;

namespace EvriLix.Authentication.Models.Token;

internal class RenewResponse : TokenResponse
{
}
