/*
 * Distinguishes valid from invalid invitation entries.
 */
namespace EvriLix.UI;

public enum InvitationEntryState
{
    Valid,
    Invalid
}
