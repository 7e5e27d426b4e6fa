/*
 * Turns disk item strings into file operation requests asynchronously.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface ILockerReconciler
{
    Task<FileOperationRequest[]> GetRequests(string[] diskItems);
}
