/*
 * Whether an entered sharing invitation is usable; Valid is the default value.
 */
namespace EvriLix.UI.Sharing.Models;

public enum InvitationEntryState
{
    Valid,
    Invalid
}
