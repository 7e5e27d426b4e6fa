/*
 * Generates a recovery key returned as a SecureValue.
 */
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts;

public interface IRecoveryKeyGenerator
{
    SecureValue Generate();
}
