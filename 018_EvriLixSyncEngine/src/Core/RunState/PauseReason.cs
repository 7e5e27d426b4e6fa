/*
 * Pause reasons are bit flags, so several can hold at once, e.g. Suspended | ManualPause = 5.
 */
using System;

namespace EvriLix.SyncEngine.Core.RunState;

[Flags]
internal enum PauseReason
{
    None                  = 0,
    Suspended             = 1 << 0,
    AwaitingConnectivity  = 1 << 1,
    ManualPause           = 1 << 2,
    QuotaExceeded         = 1 << 3,
}
