/*
 * Describes one file system change: its event type, when it happened, the current path and the
 * previous path.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Models.V4;

public record FileWatcherEvent
{
    /// <summary>
    /// Copy constructor behind with-expressions; it copies all four members so that a derived
    /// record can also clone them.
    /// </summary>
    [SetsRequiredMembers]
    protected FileWatcherEvent(FileWatcherEvent original)
    {
        OldFilePath = original.OldFilePath;
        FilePath = original.FilePath;
        EventTime = original.EventTime;
        EventType = original.EventType;
    }

    public FileWatcherEvent() { }

    /// <summary>
    /// Required for every event, whatever its EventType, because the record gives it no default.
    /// </summary>
    public required string OldFilePath { get; init; }
    public required string FilePath { get; init; }
    public required FileWatcherEventType EventType { get; init; }
    /// <summary>
    /// A DateTimeOffset keeps the offset in which the event time was recorded.
    /// </summary>
    public required DateTimeOffset EventTime { get; init; }
}
