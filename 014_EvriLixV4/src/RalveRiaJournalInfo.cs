/*
 * Settable journal state that satisfies both the shared and V4 IRalveRiaJournalInfo contracts
 * through one property set.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.V4;

public class RalveRiaJournalInfo : IRalveRiaJournalInfo, EvriLix.Shared.Contracts.V4.IRalveRiaJournalInfo
{
    public bool IsUnlocked { get; set; }
    public Guid RootJournalId { get; set; }
    public Guid SharedRootJournalId { get; set; }
}
