using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Thrown when a sync action creates new unsyncables or blocked deletes.
/// Gives raygun a stable fingerprint per user action so repeated events group into a
/// single issue instead of creating one issue per click (matches
/// <c>DeleteConsentShownException</c> / <c>SyncActionCancelledException</c> pattern).
///
/// The <c>Reasons</c> breakdown (e.g. <c>BackupLocked:3</c>) is appended to the message
/// and exposed via <see cref="Exception.Data"/> (<c>"Reasons"</c>) for server-side debugging.
/// </summary>
public class SyncActionCreatedException : Exception
{
    /// <summary>
    /// Items go only into Data and never into the message, so the message stays stable for
    /// grouping.
    /// </summary>
    public SyncActionCreatedException(int newUnsyncable, int newBlockedDeletes, string reasons, string items, TimeSpan processUptime)
        : base(BuildMessage(newUnsyncable, newBlockedDeletes, reasons, processUptime))
    {
        Data["NewUnsyncable"] = newUnsyncable;
        Data["NewBlockedDeletes"] = newBlockedDeletes;
        Data["Reasons"] = reasons;
        Data["Items"] = items;
        // Whole seconds only, with the fraction truncated.
        Data["ProcessUptimeSeconds"] = (int)processUptime.TotalSeconds;
    }

    private static string BuildMessage(int newUnsyncable, int newBlockedDeletes, string reasons, TimeSpan processUptime)
    {
        // Reasons appear only when the count is non-zero and the reasons are non-empty. For
        // example, "New unsyncable: 3 (BackupLocked:3)", but with 0 the result is just "New
        // unsyncable: 0".
        var unsyncablePart = newUnsyncable != 0 && !string.IsNullOrEmpty(reasons)
            ? $"New unsyncable: {newUnsyncable} ({reasons})"
            : $"New unsyncable: {newUnsyncable}";
        return $"Sync action created. {unsyncablePart}. New blocked deletes: {newBlockedDeletes}. " +
               $"Process uptime: {(int)processUptime.TotalSeconds}s.";
    }
}
