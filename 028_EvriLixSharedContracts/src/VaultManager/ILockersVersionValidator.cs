/*
 * Checks asynchronously whether locker versions are valid and returns one bool.
 */
namespace EvriLix.Shared.Contracts.VaultManager;

public interface ILockersVersionValidator
{
    Task<bool> AreLockerVersionsValid();
}
