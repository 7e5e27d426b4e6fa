using EvriLix.Shared.Data;

namespace EvriLix.Logging;

/// <summary>
/// One queued row for ActivityDatabase's writer. Events are pooled: Init refills a rented one,
/// and the writer hands it back to EventPool once its batch is written.
/// </summary>
internal abstract class DbEvent
{
    public long Timestamp;
}

internal sealed class CallbackEvent : DbEvent
{
    public ActivityCallbackType Type;
    public long FileId;
    public string ProcessName;
    public int Flags;

    public CallbackEvent Init(long timestamp, ActivityCallbackType type, long fileId, string processName, int flags)
    {
        (Timestamp, Type, FileId, ProcessName, Flags) = (timestamp, type, fileId, processName, flags);
        return this;
    }
}

internal sealed class RenameEvent : DbEvent
{
    public RenameType Type;
    public long FileId;
    public string SourcePath;
    public string TargetPath;
    public int Flags;
    public string ProcessName;

    public RenameEvent Init(long timestamp, RenameType type, long fileId, string sourcePath, string targetPath, int flags, string processName)
    {
        (Timestamp, Type, FileId, SourcePath, TargetPath, Flags, ProcessName) = (timestamp, type, fileId, sourcePath, targetPath, flags, processName);
        return this;
    }
}

internal sealed class JournalEvent : DbEvent
{
    public long FileId;
    public long ParentId;
    public int Changes;
    public int Attrs;
    public JournalTag Tag;

    public JournalEvent Init(long timestamp, long fileId, long parentId, int changes, int attrs, JournalTag tag)
    {
        (Timestamp, FileId, ParentId, Changes, Attrs, Tag) = (timestamp, fileId, parentId, changes, attrs, tag);
        return this;
    }
}

internal sealed class OwnOpEvent : DbEvent
{
    public OwnOpType Type;
    public long FileId;

    public OwnOpEvent Init(long timestamp, OwnOpType type, long fileId)
    {
        (Timestamp, Type, FileId) = (timestamp, type, fileId);
        return this;
    }
}

internal sealed class RalveRiaEvent : DbEvent
{
    public RalveRiaOp Op;
    public byte[] JournalId;
    public byte[] NodeId;
    public long? Sequence;
    public byte[] ParentId;
    public long FileId;
    public long? Extra;

    public RalveRiaEvent Init(long timestamp, RalveRiaOp op, byte[] journalId, byte[] nodeId, long? sequence, byte[] parentId, long fileId, long? extra)
    {
        (Timestamp, Op, JournalId, NodeId, Sequence, ParentId, FileId, Extra) = (timestamp, op, journalId, nodeId, sequence, parentId, fileId, extra);
        return this;
    }
}

internal sealed class KnownIdEvent : DbEvent
{
    public string Name;
    public long FileId;

    public KnownIdEvent Init(long timestamp, string name, long fileId)
    {
        (Timestamp, Name, FileId) = (timestamp, name, fileId);
        return this;
    }
}

internal sealed class KnownNodeIdEvent : DbEvent
{
    public string Name;
    public byte[] NodeId;

    public KnownNodeIdEvent Init(long timestamp, string name, byte[] nodeId)
    {
        (Timestamp, Name, NodeId) = (timestamp, name, nodeId);
        return this;
    }
}

/// <summary>
/// Clears every table once the events queued before it are written.
/// </summary>
internal sealed class TruncateEvent : DbEvent
{
    public TruncateEvent Init(long timestamp)
    {
        Timestamp = timestamp;
        return this;
    }
}
