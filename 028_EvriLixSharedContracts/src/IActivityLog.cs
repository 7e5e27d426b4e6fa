using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Records callbacks, journal events and the app's own operations, so the app's own changes can be
/// told apart from outside ones.
/// </summary>
public interface IActivityLog
{
    /// <summary> 
    /// Begin logging callbacks and calls. Clears the existing log.
    /// </summary>
    void Start();

    /// <summary>
    /// Log a callback called by the library.
    /// </summary>
    void LogCallback(ActivityCallbackType type, FileId fileId, string processName, int flags = 0);

    /// <summary>
    /// Log a file rename operation.
    /// </summary>
    void LogRename(FileId fileId, string sourcePath, string targetPath, RenameCallbackParameters.RenameFlags flags, string processName);

    /// <summary>
    /// Log a file rename completion.
    /// </summary>
    void LogRenameCompletion(FileId fileId, string sourcePath, string currentPath, string processName);

    /// <summary>
    /// Log a file journal change event.
    /// </summary>
    void LogJournalChange(FileId fileId, FileId parentId, FileJournalChangeType changes, FileAttributesEx attrs);

    /// <summary>
    /// Log a file operation started by the app (so we can filter telemetry from apps operations)
    /// </summary>
    void LogOwnOp(OwnOpType type, FileId fileId);

    /// <summary>
    /// Log an operation outside <c>RalveRia</c>. Replayed into
    /// <c>ApplyBoundary</c> on the boundary journal after the next apply and
    /// before the next <c>Step</c>.
    /// </summary>
    void LogRalveRiaOp(RalveRiaOp op, Guid journalId,
        long? sequence = null, Guid? nodeId = null, Guid? parentId = null,
        FileId fileId = default, long? extra = null);

    /// <summary>
    /// Known name hook: <paramref name="name"/> resolves to <paramref name="fileId"/>'s
    /// known-state snapshot in the names dump; a later <see cref="LogOwnOp"/>,
    /// <see cref="LogRename"/> or journal-delete line for the same id updates it.
    /// Also keys the detail text of <see cref="RalveRiaOp"/> lines.
    /// </summary>
    void SetKnownFileId(string name, FileId fileId);

    /// <summary>
    /// Known name hook keyed by the immutable model NodeId. Dehydrate callbacks may legitimately
    /// arrive with a zero volume-qualified FileId; the model node's recorded NodeId remains the
    /// stable local identity and can recover the OperationLog name.
    /// </summary>
    void SetKnownNodeId(string name, Guid nodeId);

    /// <summary>
    /// Export current log to file. Returns path to the exported file.
    /// </summary>
    string ExportToFile();
}
