/*
 * Asks asynchronously whether a file, given with its journal id, may be dehydrated.
 */
using System;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IDehydrationGuard
{
    Task<bool> CanDehydrate(Guid fileId, Guid journalId);
}
