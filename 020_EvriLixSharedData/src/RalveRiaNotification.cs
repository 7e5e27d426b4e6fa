/*
 * Holds one Guid, ChangedJournal, in a mutable public field.
 */
namespace EvriLix.Shared.Data;

public class RalveRiaNotification
{
    public required Guid ChangedJournal;
}
