/*
 * Turns the items on disk, given as strings, into file operation requests.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface ILockerReconciler
{
    Task<FileOperationRequest[]> GetRequests(string[] diskItems);
}
