/*
 * Exposes blocked deletes as a read-only observable dictionary keyed by FileId.
 */
using EvriLix.Shared.Data;

using ObservableCollections;

using R3;

namespace EvriLix.Shared.Contracts;

public interface IBlockedDeleteRegistry
{
    IReadOnlyObservableDictionary<FileId, BlockedDelete> Blocked { get; }
}
