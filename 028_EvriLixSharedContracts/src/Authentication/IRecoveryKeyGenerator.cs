using Melranex.SecureData;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// Service for generating SecureValue with recovery key
/// </summary>
public interface IRecoveryKeyGenerator
{
    /// <summary>
    /// Generates new SecureValue
    /// </summary>
    public SecureValue Generate();
}
