using System;

namespace EvriLix.SyncEngine;

// A single member of a closed set: what can wake a deferred operation again.
internal abstract record Retrigger
{
    // External retriggers: an outside event wakes the operation.
    public static readonly Retrigger ParentReconciled = new ExternalEvent(ExternalEventKind.ParentReconciled);
    /// <summary>
    /// Records compare by value, so a new ExternalEvent with the same kind equals this shared
    /// instance.
    /// </summary>
    public static readonly Retrigger RemoteChange = new ExternalEvent(ExternalEventKind.RemoteChange);
    public static readonly Retrigger JournalAccessChange = new ExternalEvent(ExternalEventKind.JournalAccessChange);

    // Nothing: no retrigger.
    public static readonly Retrigger Nothing = new None();

    // Timer: wake the operation after Delay.
    public static Retrigger After(TimeSpan? delay = null) => new Timer(delay);

    /// <summary>
    /// Has no static factory like After; it stands for a branch the shown code expects never to
    /// reach, kept distinct from Nothing so the two do not compare equal.
    /// </summary>
    public static readonly Retrigger Unreachable = new UnreachableBranch();

    internal sealed record ExternalEvent(ExternalEventKind Kind) : Retrigger;

    internal sealed record Timer(TimeSpan? Delay) : Retrigger;

    internal sealed record None : Retrigger;

    internal sealed record UnreachableBranch : Retrigger;
}
