/*
 * Turns migration exceptions into user-facing warning dialogs and keeps a running tally of them
 * for later diagnostics reports. ShowWarningFor sorts the exception into a header, a body and a
 * tally key. For in-use and access-denied cases it adds lock holders or ACL findings to the body.
 * It then records the key's count and a path-scrubbed sample, and finally awaits the dialog.
 * ReportDiagnostics and ReportAbortedDiagnostics later read that shared tally, together with
 * optional MigrationStats. They log a summary and forward it to the exception handler as info,
 * warning or error.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using MigrationStats = EvriLix.Shared.Contracts.UI.MigrationStats;
using DenyAudience = EvriLix.Shared.Services.IO.DenyAudience;

namespace EvriLix.UI;

public partial class MigrationWarningService(
    IWindowShowingService windowShowingService,
    IFileLockInspector fileLockInspector,
    IPathHashConverter pathHashConverter,
    IExceptionHandler<MigrationWarningService> exceptionHandler,
    ILogger<MigrationWarningService> logger)
    : IMigrationWarningService
{
    /// <summary>
    /// Tally keyed by warning kind: "file_in_use", "access_denied", "disk_full", or "unexpected:"
    /// plus the exception type name. Count grows with each repeat, while Sample stays the scrubbed
    /// exception from the first occurrence.
    /// </summary>
    private readonly Dictionary<string, (int Count, Exception Sample)> _errors = new();
    /// <summary>
    /// Upper bound on process-name groups listed under "File used by"; extra holders are summarized
    /// in one overflow line.
    /// </summary>
    private const int MaxBlockersShown = 5;
    private const int MaxProcessNameLength = 64;
    /// <summary>
    /// Passed to the subtree culprit search, and reused as the threshold for the "beyond the scan
    /// limit" note.
    /// </summary>
    private const int MaxCulpritsShown = 5;
    /// <summary>
    /// Cap on files collected from a folder when asking which processes hold any file inside it.
    /// </summary>
    private const int MaxSubtreeFilesProbed = 500;

    /// <summary>
    /// The body is built first, which may query lock holders or ACLs. The tally is updated next,
    /// and the dialog is awaited last, so a canceled or failing dialog still leaves the warning
    /// counted.
    /// </summary>
    public async Task ShowWarningFor(Exception ex, string path, CancellationToken ct)
    {
        // Only the stored telemetry sample uses this scrubbed message; the dialog text below still
        // shows the raw path and message.
        string scrubbed = ScrubPath(ex.Message, path);
        string header, body, key;

        switch (ex)
        {
            // Sharing and lock violations are matched through the Win32 code inside HResult, so
            // other IOExceptions fall through to the disk-full case or the default.
            case IOException ioEx when NativeExceptions.IsWin32Error(ioEx.HResult, Windows.Win32.Foundation.WIN32_ERROR.ERROR_SHARING_VIOLATION) ||
                                       NativeExceptions.IsWin32Error(ioEx.HResult, Windows.Win32.Foundation.WIN32_ERROR.ERROR_LOCK_VIOLATION):
                (header, body, key) = ("File is in use",
                    AppendBlockers($"Close the file in other applications and try again.\n\nFile in use:\n{path}", path),
                    "file_in_use");
                break;
            // Access-denied bodies carry ACL findings from BuildAccessDeniedBody, and then any
            // lock holders from AppendBlockers.
            case UnauthorizedAccessException:
                (header, body, key) = ("Access denied", AppendBlockers(BuildAccessDeniedBody(path), path), "access_denied");
                break;
            // Disk-full text is fixed and names no path, so every file failing this way counts
            // under the same key.
            case IOException ioEx when NativeExceptions.IsWin32Error(ioEx.HResult, Windows.Win32.Foundation.WIN32_ERROR.ERROR_DISK_FULL) ||
                                       NativeExceptions.IsWin32Error(ioEx.HResult, Windows.Win32.Foundation.WIN32_ERROR.ERROR_HANDLE_DISK_FULL):
                (header, body, key) = ("Not enough disk space", "Free up disk space and try again.", "disk_full");
                break;
            // The key includes the exception type name. For example, an InvalidOperationException
            // counts under "unexpected:InvalidOperationException", which ReportDiagnostics prefers
            // when picking a sample.
            default:
                (header, body, key) = ("Migration failed",
                    $"An unexpected error occurred while migrating this file. Please try again or contact support if the problem persists.\n\nFile: {path}\n\nError: {ex.Message}",
                    $"unexpected:{ex.GetType().Name}");
                break;
        }

        // A repeat only bumps the count; the first sample is kept, so telemetry shows the earliest
        // stack trace for that key.
        if (_errors.TryGetValue(key, out var existing))
            _errors[key] = (existing.Count + 1, existing.Sample);
        else
            _errors[key] = (1, BuildScrubbedException(ex, scrubbed)); // store scrubbed version for telemetry

        // The window service builds the view model lazily from the header and body captured above;
        // ct is passed on to it.
        await windowShowingService.ShowAwaitableWindow<MigrationWarningDialogView, MigrationWarningDialogViewModel>(
            () => new MigrationWarningDialogViewModel { WarningHeader = header, WarningBody = body },
            ct);
    }

    /// <summary>
    /// Decide which access message to show. Prefer specific deny-ACE diagnostics on the target itself.
    /// Otherwise scan the subtree for culprits (child file/folder with its own deny ACE). If nothing is
    /// locally visible, we fall through to a generic body.
    /// </summary>
    private static string BuildAccessDeniedBody(string path)
    {
        // Diagnostics for the target itself come first. Only when they yield no hint text is a
        // directory's subtree searched.
        var diagnostics = AclHelper.ReadAccessDiagnostics(path);
        string? hints = FormatAccessHints(diagnostics);
        // Stays 1 unless subtree culprits are found. Then the header reports how many were listed,
        // e.g. 3 culprits give "cannot access 3 item(s)".
        int itemCount = 1;

        if (hints == null && Directory.Exists(path))
        {
            IReadOnlyList<AccessCulprit> culprits = AclHelper.FindAccessCulpritsInSubtree(path, MaxCulpritsShown, 1000);
            // An empty culprit list leaves hints null, so the short body without remediation steps
            // is returned.
            if (culprits.Count > 0)
            {
                hints = FormatCulpritHints(path, culprits);
                itemCount = culprits.Count;
            }
        }

        var header = $"EvriLix cannot access {itemCount} item(s). " +
                     $"It may be blocked by antivirus software, marked as read-only or current Windows account doesn't have permissions to modify it.";

        // With any hint text, the body adds the hint lines and Security-tab steps; otherwise only
        // the header and location are shown.
        if (hints is not null)
        {
            return
                $"{header}\n\n" +
                $"Item(s) location:\n{path}\n\n" +
                $"{hints}\n\n" +
                $"Right-click the item, select Properties, and navigate to the Security tab. " +
                $"Remove the deny rule, or clear the attribute, then retry.";
        }

        return
            $"{header}\n\n" +
            $"Item(s) location:\n{path}";
    }

    /// <summary>
    /// Returns null both when diagnostics are missing and when an existing item has no flagged
    /// attribute or deny entry. That null lets BuildAccessDeniedBody fall back to the subtree
    /// search.
    /// </summary>
    private static string? FormatAccessHints(AccessDiagnostics? diagnostics)
    {
        if (diagnostics is null) return null;
        // A vanished item short-circuits to one line, skipping the attribute and ACE checks.
        if (!diagnostics.Exists) return "• The file or folder no longer exists at this path.";

        var bullets = new List<string>();
        if (diagnostics.IsReadOnly) bullets.Add("• Read-only attribute");
        if (diagnostics.IsSystem) bullets.Add("• System attribute");
        foreach (var ace in diagnostics.DenyAces)
        {
            // Any audience other than Everyone is worded as the current user.
            var who = ace.Audience == DenyAudience.Everyone ? "Everyone" : "your user";
            bullets.Add($"• Deny on {who}: {ace.Rights}");
        }

        return bullets.Count > 0 ? string.Join("\n", bullets) : null;
    }

    /// <summary>
    /// Builds a header line, then one bullet per culprit named relative to rootPath. For example,
    /// root C:\A and culprit C:\A\B\c.txt show as B\c.txt.
    /// </summary>
    private static string FormatCulpritHints(string rootPath, IReadOnlyList<AccessCulprit> culprits)
    {
        var lines = new List<string> { $"At least {culprits.Count} item(s) inside have restrictive access:" };
        foreach (var culprit in culprits)
        {
            var relativeName = Path.GetRelativePath(rootPath, culprit.Path);
            // Culprits whose diagnostics could not be read still get a bullet, just without
            // reasons.
            if (culprit.Diagnostics is null)
            {
                lines.Add($"• {relativeName} — could not read access info (security descriptor likely restricted).");
                continue;
            }
            var reasons = new List<string>();
            if (culprit.Diagnostics.IsReadOnly) reasons.Add("Read-only attribute");
            if (culprit.Diagnostics.IsSystem) reasons.Add("System attribute");
            foreach (var ace in culprit.Diagnostics.DenyAces)
            {
                var who = ace.Audience == DenyAudience.Everyone ? "Everyone" : "your user";
                reasons.Add($"Deny on {who}: {ace.Rights}");
            }
            // Reasons for one culprit are joined with "; " on a single bullet. A culprit with
            // diagnostics but no flags gets nothing after the dash.
            lines.Add($"• {relativeName} — {string.Join("; ", reasons)}");
        }

        // Reaching MaxCulpritsShown, the same value given to the subtree search, adds a note that
        // more may exist; 5 culprits add it, 4 do not.
        if (culprits.Count >= MaxCulpritsShown)
            lines.Add("• Additional items beyond the scan limit may also be affected.");

        return string.Join("\n", lines);
    }

    /// <summary>
    /// If nothing holds path and it is a directory, up to MaxSubtreeFilesProbed files inside are
    /// checked instead, and the header says the lock is on a file inside. With no holders at all,
    /// body is returned unchanged.
    /// </summary>
    private string AppendBlockers(string body, string path)
    {
        IReadOnlyList<FileLockHolder> blockers = fileLockInspector.GetProcessesHoldingFile(path);
        var header = "File used by";

        if (blockers.Count == 0 && Directory.Exists(path))
        {
            IReadOnlyList<string> subtreeFiles = EnumerateSubtreeFiles(path, MaxSubtreeFilesProbed);
            if (subtreeFiles.Count > 0)
            {
                blockers = fileLockInspector.GetProcessesHoldingAnyOf(subtreeFiles);
                header = "File used by (a file inside this folder)";
            }
        }

        if (blockers.Count == 0) return body;

        // Holders are grouped by sanitized process name, ignoring case, so two instances of one
        // program become one bullet listing both PIDs. Only the first MaxBlockersShown groups are
        // kept.
        var distinct = blockers
            .GroupBy(h => SanitizeProcessName(h.ProcessName), StringComparer.OrdinalIgnoreCase)
            .Take(MaxBlockersShown)
            .Select(g => $"{g.Key} (PID {string.Join(", ", g.Select(h => h.ProcessId))})")
            .ToList();

        logger.LogDebug("File blocked by {Count} process(es)", blockers.Count);

        // The overflow count uses raw holders, not groups: 7 holders give "…and 2 more".
        var overflow = blockers.Count > MaxBlockersShown
            ? $"\n• …and {blockers.Count - MaxBlockersShown} more"
            : string.Empty;

        return $"{body}\n\n{header}:\n• {string.Join("\n• ", distinct)}{overflow}";
    }

    /// <summary>
    /// Collects up to maxFiles file paths anywhere under dir, for lock probing.
    /// </summary>
    private IReadOnlyList<string> EnumerateSubtreeFiles(string dir, int maxFiles)
    {
        var files = new List<string>();
        // AttributesToSkip None overrides the default skipping of hidden and system files, so
        // those are probed too. IgnoreInaccessible skips folders that refuse listing instead of
        // throwing.
        var options = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.None,
        };
        try
        {
            foreach (var entry in Directory.EnumerateFiles(dir, "*", options))
            {
                // Checked before adding, so the list never exceeds maxFiles.
                if (files.Count >= maxFiles) break;
                files.Add(entry);
            }
        }
        catch (Exception innerEx)
        {
            // Errors are swallowed and the files gathered so far are still returned, so lock
            // probing goes ahead with a partial list.
            logger.LogDebug(innerEx, "Subtree enumeration failed");
        }
        return files;
    }

    private string ScrubPath(string message, string path)
    {
        // An empty message or path returns the message as is. Otherwise every case-insensitive
        // occurrence of the full path is replaced by its hash.
        if (string.IsNullOrEmpty(message) || string.IsNullOrEmpty(path)) return message;
        string hash = pathHashConverter.GetHashedPath(path);
        return message.Replace(path, hash, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The wrapper's message is prefixed with the original type name, e.g. "IOException: " plus the
    /// scrubbed text. It carries the original stack trace string.
    /// </summary>
    private static Exception BuildScrubbedException(Exception original, string scrubbedMessage)
    {
        // Wrap with the scrubbed message so log.Error() / telemetry don't leak raw paths.
        var scrubbedEx = new MigrationDiagnosticsException($"{original.GetType().Name}: {scrubbedMessage}");
        // An exception that was never thrown has no stack trace, and then the wrapper gets none
        // either.
        if (!string.IsNullOrEmpty(original.StackTrace))
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.SetRemoteStackTrace(scrubbedEx, original.StackTrace);
        return scrubbedEx;
    }

    /// <summary>
    /// Nothing is reported when there are no recorded warnings and no stats. Otherwise the same
    /// parts go to the log as a warning and to the exception handler as an error.
    /// </summary>
    public void ReportAbortedDiagnostics(MigrationStats? stats)
    {
        List<string> parts = BuildDiagnosticParts(stats);
        if (parts.Count == 0) return;

        var message = $"Migration aborted: {string.Join(". ", parts)}";
        logger.LogWarning("Migration aborted diagnostics: {Details}", string.Join(". ", parts));
        exceptionHandler.HandleAsError(new MigrationAbortedException(message), message, true);
    }

    /// <summary>
    /// Parts come in a fixed order: the warning tally first if any, then the stats lines if stats
    /// is given.
    /// </summary>
    private List<string> BuildDiagnosticParts(MigrationStats? stats)
    {
        var parts = new List<string>();

        if (_errors.Count > 0)
        {
            int count = _errors.Values.Sum(e => e.Count);
            // Keys are listed by descending count; three in-use and one disk-full warning give "4
            // warning(s): file_in_use=3, disk_full=1".
            string names = string.Join(", ", _errors.OrderByDescending(e => e.Value.Count).Select(e => $"{e.Key}={e.Value.Count}"));
            parts.Add($"{count} warning(s): {names}");
        }

        if (stats != null)
        {
            parts.Add($"remote: {stats.RemoteNodeCount} nodes");
            parts.Add($"sync root: {stats.TotalEntries} entries ({stats.Files} files, {stats.Directories} dirs)");
            parts.Add($"placeholders: {stats.V3Placeholders} V3, {stats.NonPlaceholders} non-placeholder, {stats.HardlinkedSkipped} hardlinked");
            parts.Add($"converted: {stats.ConvertedToV4} to V4, {stats.MarkedInSync} in-sync");
            parts.Add($"unmapped: {stats.UnmappedDehydrated} dehydrated deleted, {stats.UnmappedHydrated} hydrated reverted");
            parts.Add($"miss reasons: lockerMissing={stats.UnmappedLockerMissing}, nodeNotInTree={stats.UnmappedNodeNotInTree}, ralveRiaNull={stats.UnmappedRalveRiaReturnedNull}");
            parts.Add($"mapping mismatches: {stats.MappingMismatches}");
            parts.Add($"converted-under-reverted-dir: {stats.MisplacedConverted}");
            parts.Add($"dropped lockers: {stats.DroppedLockers}");
            parts.Add($"conversion errors: {stats.ConversionErrors}");
            parts.Add($"dir enumeration errors: {stats.DirectoryEnumerationErrors}");
            parts.Add($"left unconverted: {stats.UnconvertedItems}");
            parts.Add($"items moved: {stats.ItemsMoved} ({stats.MoveCollisionsDeconflicted} collider(s) moved aside)");
            parts.Add($"timing: remote={stats.RemoteMigrationDuration}, local={stats.LocalMigrationDuration}");
        }

        return parts;
    }

    /// <summary>
    /// Logs every part at information level. It escalates to a warning only for recorded dialogs or
    /// nonzero failure counters in stats; otherwise a completed-migration info event is sent only
    /// when stats was supplied.
    /// </summary>
    public void ReportDiagnostics(MigrationStats? stats = null)
    {
        List<string> parts = BuildDiagnosticParts(stats);

        if (parts.Count == 0) return;
        logger.LogInformation("Migration diagnostics: {Details}", string.Join(". ", parts));

        // Other stats counters, such as unconverted items or dropped lockers, appear in the log
        // but do not turn the report into a warning.
        bool hasRealFailures = _errors.Count > 0
            || stats is { ConversionErrors: > 0 } || stats is { DirectoryEnumerationErrors: > 0 }
            || stats is { MappingMismatches: > 0 } || stats is { UnmappedRalveRiaReturnedNull: > 0 };
        if (hasRealFailures)
        {
            int count = _errors.Values.Sum(e => e.Count);
            // When failures exist only in stats the tally is empty, so the message reads "0
            // warning(s) [silent errors only]".
            string failures = _errors.Count > 0
                ? string.Join(", ", _errors.OrderByDescending(e => e.Value.Count).Select(e => $"{e.Key}={e.Value.Count}"))
                : "silent errors only";
            var message = $"Migration had issues: {count} warning(s) [{failures}]";

            Exception? sample = null;
            if (_errors.Count > 0)
            {
                // The first unexpected-error sample in dictionary order wins; otherwise the sample
                // of the most frequent key is attached.
                Exception? unexpected = _errors
                    .Where(e => e.Key.StartsWith("unexpected:", StringComparison.Ordinal))
                    .Select(e => e.Value.Sample)
                    .FirstOrDefault();
                sample = unexpected ?? _errors.Values.MaxBy(e => e.Count).Sample;
            }

            exceptionHandler.HandleAsWarning(new MigrationDiagnosticsException(message, sample), message);
        }
        else if (stats != null)
        {
            // Success path: only emit MigrationCompleted for real migrations, not anomaly-only events.
            var message = $"Migration completed: {string.Join(". ", parts)}";
            exceptionHandler.HandleAsInfo(new MigrationCompletedDiagnosticsException(message), message);
        }
    }
}
