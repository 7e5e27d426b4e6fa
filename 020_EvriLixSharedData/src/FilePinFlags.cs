using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Options of a pin operation, matching the CF_SET_PIN_FLAGS values.
/// </summary>
/// <see href="https://learn.microsoft.com/en-us/windows/win32/api/cfapi/ne-cfapi-cf_set_pin_flags"/>
[Flags]
public enum FilePinFlags
{
    /// <summary>
    /// Combine with |, e.g. Recurse | RecurseStopOnError is 0x5.
    /// </summary>
    None = 0,
    Recurse = 0x1,
    RecurseOnly = 0x2,
    RecurseStopOnError = 0x4,

    // Recurse under the name that the reconciler's IgnoreHandler uses.
    Recursive = Recurse,

    // The flag that the placeholder update passes while it unpins before dehydrating; CF_SET_PIN_FLAGS has no bit for it,
    // so it sets none.
    FilePinFlagBlockDehydration = None,
}
