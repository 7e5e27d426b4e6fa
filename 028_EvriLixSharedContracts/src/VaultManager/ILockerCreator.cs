namespace EvriLix.Shared.Contracts.VaultManager;

public interface ILockerCreator
{
    /// <summary>
    /// The caller provides both the name and the id of the new locker.
    /// </summary>
    Task CreateLocker(string lockerName, Guid lockerId);
}
