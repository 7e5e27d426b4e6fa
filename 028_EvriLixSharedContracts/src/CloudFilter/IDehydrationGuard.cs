/*
 * Decides asynchronously whether the file with the given file id and journal id may be dehydrated.
 */
namespace EvriLix.Shared.Contracts.CloudFilter;

public interface IDehydrationGuard
{
    Task<bool> CanDehydrate(Guid fileId, Guid journalId);
}
