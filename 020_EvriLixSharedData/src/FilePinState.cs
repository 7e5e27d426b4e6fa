/*
 * Pin states with explicit values 0 to 4 that must stay fixed.
 */
namespace EvriLix.Shared.Data;

/// <see href="https://learn.microsoft.com/en-us/windows/win32/api/cfapi/ne-cfapi-cf_pin_state"/>
public enum FilePinState
{
    Unspecified = 0,
    Pinned = 1,
    Unpinned = 2,
    Excluded = 3,
    Inherit = 4
}
