/*
 * Contract with one call that sets a secret; it takes no argument and returns nothing.
 */
namespace EvriLix.Shared.Contracts.Authentication;

public interface ISingleInstanceSecretStore
{
    void SetSecret();
}
