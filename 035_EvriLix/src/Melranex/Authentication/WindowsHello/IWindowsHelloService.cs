using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Melranex.Authentication.WindowsHello {
    /// <summary>
    /// Every method here may throw WindowsHelloException, which callers can also catch as
    /// AuthenticationException. CreateNewKey replaces any key the user already has and can return
    /// null when validation fails. CreateKey signs the given challenge with the user's existing key
    /// and throws when no key exists. Callers should check IsSupported before either of them.
    /// </summary>
    public interface IWindowsHelloService {
        /// <summary> Check if Windows Hello is supported on the device.
        /// The system checks device capabilities (TPM, biometric sensors, or PIN support).
        /// </summary>
        /// <exception cref="WindowsHelloException"></exception>
        Task<bool> IsSupported();

        /// <summary>
        /// Sets up a new Windows Hello protected key.
        /// <para>Generates a WindowsHelloKey with a new credential.</para>
        /// <para>If the key already exists, deletes it and creates a new one.</para>
        /// </summary>
        /// <remarks>
        /// WindowsHelloKey contains a KeyCredential with public key.
        /// Should be saved locally together with the private key.
        /// Can return null if the validation is failed
        /// </remarks>
        /// <exception cref="WindowsHelloException"></exception>
        Task<WindowsHelloKey> CreateNewKey(string userId);

        /// <summary>
        /// Creates a existent Windows Hello protected key by given challenge.
        /// <para>Generates a WindowsHelloKey with a new credential.</para>
        /// <para>If the key is not exists throws KeyCredentialNotFoundException.</para>
        /// </summary>
        /// <remarks>
        /// WindowsHelloKey contains a KeyCredential with signature signed with the private key.
        /// </remarks>
        /// <exception cref="WindowsHelloException"></exception>
        Task<WindowsHelloKey> CreateKey(string userId, byte[] challenge);
    }
}
