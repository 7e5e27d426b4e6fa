using EvriLix.Shared.Data;
using System.Threading.Tasks;

namespace EvriLix.Authentication;

internal interface IUserKeyPairLoadService
{
    /// <summary>
    /// Fetches the users private identity and its encrypted private key.
    /// </summary>
    /// <returns>The result of loading the key pair.</returns>
    Task<KeyPairLoadResult> LoadKeyPair();
}
