/*
 * Records an activity trail of callbacks, renames and their completion, journal changes, the app's
 * own operations and RalveRia operations. SetKnownFileId and SetKnownNodeId link names to ids, and
 * ExportToFile returns a string.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Logging;

public interface IActivityLog
{
    void Start();

    void LogCallback(ActivityCallbackType type, FileId fileId, string processName, int flags = 0);

    void LogRename(FileId fileId, string sourcePath, string targetPath, RenameCallbackParameters.RenameFlags flags, string processName);

    void LogRenameCompletion(FileId fileId, string sourcePath, string currentPath, string processName);

    void LogJournalChange(FileId fileId, FileId parentId, FileJournalChangeType changes, FileAttributesEx attrs);

    void LogOwnOp(OwnOpType type, FileId fileId);

    /// <summary>
    /// Only op and journalId are required; the ids, sequence and extra value are optional, and
    /// fileId defaults to default(FileId).
    /// </summary>
    void LogRalveRiaOp(RalveRiaOp op, Guid journalId, long? sequence = null, Guid? nodeId = null, Guid? parentId = null, FileId fileId = default, long? extra = null);

    void SetKnownFileId(string name, FileId fileId);

    void SetKnownNodeId(string name, Guid nodeId);

    string ExportToFile();
}
