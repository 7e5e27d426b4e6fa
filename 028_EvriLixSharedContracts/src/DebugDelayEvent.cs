using System;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// <see cref="Point"/> identifies which injection site the running delay belongs to so
/// the merger can correlate the inject with the surrounding event timeline.
/// <see cref="Duration"/> is the configured delay (same value as the inject log
/// line). <see cref="IsStarting"/> distinguishes the pre-wait event (starting
/// the sleep) from any future post-wait event (sleep completed); a back-to-back start/end pair
/// for a known point means the full configured duration elapsed without an
/// unaccounted gap.
/// </summary>
public record DebugDelayEvent(
    DebugDelayPoint Point,
    TimeSpan Duration,
    bool IsStarting
);
