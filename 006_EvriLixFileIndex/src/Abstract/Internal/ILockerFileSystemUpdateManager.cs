/*
 * Declares subscribing an index manager to updates under a locker root path, and unsubscribing by
 * that path.
 */
namespace EvriLix.FileIndex.Abstract.Internal
{
    public interface ILockerFileSystemUpdateManager
    {
        void Subscribe(ILockerIndexManager lockerIndexManager, string lockerRootPath);
        void Unsubscribe(string lockerRootPath);
    }
}
