using EvriLix.Shared.Data.Enums.FileSystem;

namespace EvriLix.Shared.Contracts.FileTreeManager;

/// <summary>
/// Compares the items on disk with the locker and returns the needed operations.
/// </summary>
public interface ILockerReconciler
{
    Task<FileOperationRequest[]> GetRequests(string[] diskItems);
}
