/*
 * Holds mutable session state: an unlocked flag plus root and shared root journal ids.
 */
namespace EvriLix.Shared.Contracts;

public interface IRalveRiaJournalInfo
{
    bool IsUnlocked { get; set; }

    Guid RootJournalId { get; set; }

    Guid SharedRootJournalId { get; set; }
}
