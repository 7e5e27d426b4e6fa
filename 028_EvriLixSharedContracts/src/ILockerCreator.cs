/*
 * Creates a locker asynchronously with a caller-supplied name and Guid.
 */
namespace EvriLix.Shared.Contracts;

public interface ILockerCreator
{
    Task CreateLocker(string lockerName, Guid lockerId);
}
