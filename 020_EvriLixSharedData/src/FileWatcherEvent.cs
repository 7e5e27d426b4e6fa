/*
 * Immutable record of one file-system change: an old path, a current path, the kind of change and
 * its time. A hand-written printer lists all four members in declaration order.
 */
namespace EvriLix.Shared.Data;

public record FileWatcherEvent
{
    public required string OldFilePath { get; init; }

    public required string FilePath { get; init; }

    public required FileWatcherEventType EventType { get; init; }

    public required DateTimeOffset EventTime { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("FileWatcherEvent");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc/>
    protected virtual bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Guards against deep recursion by throwing InsufficientExecutionStackException instead of
        // letting the stack overflow.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("OldFilePath = ");
        builder.Append(OldFilePath);
        builder.Append(", FilePath = ");
        builder.Append(FilePath);
        builder.Append(", EventType = ");
        builder.Append(EventType.ToString());
        builder.Append(", EventTime = ");
        // Uses the current culture's default DateTimeOffset format, so the printed text can differ
        // between machines.
        builder.Append(EventTime.ToString());
        return true;
    }
}
