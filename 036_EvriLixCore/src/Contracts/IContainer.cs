/*
 * A path-backed item that may or may not be a locker.
 */
namespace EvriLix.Core.Contracts
{
    public interface IContainer
    {
        string Path { get; }

        bool HasLockerExtension { get; }

        bool IsLocker { get; }

        bool Exists();
    }
}
