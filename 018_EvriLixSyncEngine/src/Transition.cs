/*
 * Each factory below fixes one terminal state and fills every required member. Missing effects or
 * continuations become empty lists, so consumers never get null collections from these factories.
 * Only Deferred sets Retrigger.
 */
using System.Collections.Generic;

namespace EvriLix.SyncEngine;

// The pure result of stepping a primitive phase: inline effects, follow-up inputs, the
// terminal state, the presentation, and for deferred outcomes the retrigger that wakes it.
internal sealed record Transition
{
    public static Transition Synced(string reason) => new()
    {
        Effects = [],
        Continuations = [],
        Terminal = Terminal.Synced,
        Presentation = Presentation.None,
        Reason = reason,
    };

    /// <summary>
    /// Builds the same value as Synced, ending Synced with no effects, so only the reason string
    /// tells a no-op apart from a real sync.
    /// </summary>
    public static Transition NoOp(string reason) => new()
    {
        Effects = [],
        Continuations = [],
        Terminal = Terminal.Synced,
        Presentation = Presentation.None,
        Reason = reason,
    };

    public static Transition Gone(string reason, IReadOnlyList<InlineAction>? effects = null) => new()
    {
        Effects = effects ?? [],
        Continuations = [],
        Terminal = Terminal.Gone,
        Presentation = Presentation.None,
        Reason = reason,
    };

    /// <summary>
    /// The only factory that takes a presentation; every other one sets Presentation.None.
    /// </summary>
    public static Transition Parked(string reason, Presentation presentation,
        IReadOnlyList<InlineAction>? effects = null) => new()
    {
        Effects = effects ?? [],
        Continuations = [],
        Terminal = Terminal.ParkedExcluded,
        Presentation = presentation,
        Reason = reason,
    };

    /// <summary>
    /// The only factory that carries continuations; all others return an empty list.
    /// </summary>
    public static Transition Working(string reason, IReadOnlyList<InlineAction>? effects = null,
        IReadOnlyList<OperationInput>? continuations = null) => new()
    {
        Effects = effects ?? [],
        Continuations = continuations ?? [],
        Terminal = Terminal.Working,
        Presentation = Presentation.None,
        Reason = reason,
    };

    /// <summary>
    /// Deferred has no effects or continuations; the retrigger alone says what wakes it, such as
    /// Retrigger.After(delay).
    /// </summary>
    public static Transition Deferred(string reason, Retrigger retrigger) => new()
    {
        Effects = [],
        Continuations = [],
        Terminal = Terminal.Deferred,
        Presentation = Presentation.None,
        Reason = reason,
        Retrigger = retrigger,
    };

    public required IReadOnlyList<InlineAction> Effects { get; init; }
    public required IReadOnlyList<OperationInput> Continuations { get; init; }
    public required Terminal Terminal { get; init; }
    public required Presentation Presentation { get; init; }
    public required string Reason { get; init; }
    /// <summary>
    /// Stays null unless the value comes from Deferred.
    /// </summary>
    public Retrigger? Retrigger { get; init; }
}
