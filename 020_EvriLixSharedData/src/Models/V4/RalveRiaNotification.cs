/*
 * Carries the id of a journal that has changed.
 */
namespace EvriLix.Shared.Data.Models.V4;

public class RalveRiaNotification
{
    public required Guid ChangedJournal;
}
