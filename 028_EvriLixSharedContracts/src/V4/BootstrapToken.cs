/*
 * Wraps an access token string in an immutable object built only through Create.
 */
namespace EvriLix.Shared.Contracts.V4;

public sealed class BootstrapToken
{
    public string Value { get; }

    private BootstrapToken(string accessToken) => Value = accessToken;

    public static BootstrapToken Create(string accessToken)
    {
        return new BootstrapToken(accessToken);
    }
}
