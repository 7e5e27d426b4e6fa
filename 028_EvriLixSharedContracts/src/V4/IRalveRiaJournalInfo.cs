/*
 * Holds a settable unlock flag plus root and shared-root journal Guids.
 */
namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaJournalInfo
{
    bool IsUnlocked { get; set; }

    Guid RootJournalId { get; set; }

    Guid SharedRootJournalId { get; set; }
}
