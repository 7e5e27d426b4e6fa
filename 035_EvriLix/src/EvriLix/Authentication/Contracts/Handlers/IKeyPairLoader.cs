/*
 * Contract for loading the user's key pair and reporting authorization and identity outcome.
 */
using EvriLix.Authentication.Models.ReturnTypes;

namespace EvriLix.Authentication.Contracts.Handlers;

internal interface IKeyPairLoader
{
    Task<KeyPairLoadResult> LoadKeyPair();
}
