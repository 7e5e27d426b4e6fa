/*
 * Contract for a file-system container with a path, an existence check and locker flags.
 */
namespace EvriLix.Data.Contracts
{
    public interface IContainer
    {
        string Path { get; }
        bool HasLockerExtension { get; }
        bool IsLocker { get; }
        bool Exists();
    }
}
