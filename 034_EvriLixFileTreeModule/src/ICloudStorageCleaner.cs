/*
 * Contract for an asynchronous scan that exposes a map from Guid keys to sets of Guids.
 */
namespace EvriLix.FileTreeModule;

public interface ICloudStorageCleaner
{
    Task Scan();
    IDictionary<Guid, HashSet<Guid>> LockersWithoutContent { get; }
}
