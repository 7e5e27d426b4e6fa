/*
 * Turns migration failures into warning dialogs and keeps a per-category tally of them for later
 * diagnostic reports. ShowWarningFor sorts the exception into a header, body and error key. For
 * sharing-violation and access-denied failures, it adds the processes holding the path, or files
 * under it, and attribute or deny-rule hints. It then records the key in _errors with a
 * path-scrubbed copy of the first exception and awaits the dialog. ReportDiagnostics and
 * ReportAbortedDiagnostics later combine that tally with optional MigrationStats, log a summary,
 * and pass a new exception to the exception handler as a warning, info or error. The tally only
 * holds data once ShowWarningFor has run, so report calls made before any warning see only the
 * stats.
 */
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.Shared.Services.IO;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;
using Windows.Win32.Foundation;

namespace EvriLix.UI.Services;

public partial class MigrationWarningService : IMigrationWarningService
{
    private readonly IWindowShowingService _windowShowingService;
    private readonly IFileLockInspector _fileLockInspector;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IExceptionHandler<MigrationWarningService> _exceptionHandler;
    private readonly ILogger<MigrationWarningService> _logger;

    /// <summary>
    /// How many distinct blocker processes to name in the dialog.
    /// </summary>
    private const int MaxBlockersShown = 5;

    private const int MaxProcessNameLength = 64;

    /// <summary>
    /// Cap on distinct culprit paths retained when scanning for folder-level access
    /// blocks.
    /// </summary>
    private const int MaxCulpritsShown = 5;

    /// <summary>
    /// Upper bound on files enumerated from a folder's subtree when looking for
    /// processes that hold one of them open.
    /// </summary>
    private const int MaxSubtreeFilesProbed = 500;
    /// <summary>
    /// Tally keyed by error category: "file_in_use", "access_denied", "disk_full", or "unexpected:"
    /// plus the exception type name. Each entry holds the occurrence count and the scrubbed
    /// exception from the first occurrence of that key, which ReportDiagnostics can attach as the
    /// underlying cause.
    /// </summary>
    private readonly Dictionary<string, (int Count, Exception Exception)> _errors = new();

    public MigrationWarningService(
        IWindowShowingService windowShowingService,
        IFileLockInspector fileLockInspector,
        IPathHashConverter pathHashConverter,
        IExceptionHandler<MigrationWarningService> exceptionHandler,
        ILogger<MigrationWarningService> logger)
    {
        _windowShowingService = windowShowingService;
        _fileLockInspector = fileLockInspector;
        _pathHashConverter = pathHashConverter;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    public async Task ShowWarningFor(Exception ex, string path, CancellationToken ct)
    {
        // The path inside the message is replaced by its hashed form before anything is stored, so
        // the retained exception and later reports carry the hash. The dialog text built below
        // still uses the raw path and message.
        var scrubbedMessage = ScrubPath(ex.Message, path);

        // Arms are tried in order: sharing or lock violations, then any non-null
        // UnauthorizedAccessException, then the two disk-full codes. Everything else, including
        // IOExceptions with other codes, falls to the last arm, whose key names the type, e.g.
        // "unexpected:InvalidOperationException".
        var (header, body, errorKey) = ex switch
        {
            IOException ioEx when NativeExceptions.IsWin32Error(ioEx.HResult, WIN32_ERROR.ERROR_SHARING_VIOLATION)
                               || NativeExceptions.IsWin32Error(ioEx.HResult, WIN32_ERROR.ERROR_LOCK_VIOLATION) =>
                ("File is in use",
                 AppendBlockers(
                     "Close the file in other applications and try again.\n\nFile in use:\n" + path,
                     path),
                 "file_in_use"),

            // Genuine folder ACL blocks need elevation to fix; the dialog body is augmented
            // with the specific blocking ACE(s) on the folder itself (read-only attribute,
            // deny-for-Everyone, etc.) so the user gets actionable guidance rather than
            // just "ask an admin".
            UnauthorizedAccessException
            and { } =>
                ("Access denied",
                 AppendBlockers(
                     BuildAccessDeniedBody(path),
                     path),
                 "access_denied"),

            IOException ioEx when NativeExceptions.IsWin32Error(ioEx.HResult, WIN32_ERROR.ERROR_DISK_FULL)
                               || NativeExceptions.IsWin32Error(ioEx.HResult, WIN32_ERROR.ERROR_HANDLE_DISK_FULL) =>
                ("Not enough disk space",
                 "Free up disk space and try again.",
                 "disk_full"),

            _ => ("Migration failed",
                  "An unexpected error occurred while migrating this file. " +
                  "Please try again or contact support if the problem persists.\n\n" +
                  "File: " + path + "\n\n" +
                  "Error: " + ex.Message,
                  "unexpected:" + ex.GetType().Name),
        };

        // A repeated key only bumps the count and keeps the first stored exception, so three
        // disk-full failures leave "disk_full" mapped to a count of 3 and the first exception.
        if (_errors.TryGetValue(errorKey, out var existing))
        {
            _errors[errorKey] = (existing.Count + 1, existing.Exception);
        }
        else
        {
            _errors[errorKey] = (1, BuildScrubbedException(ex, scrubbedMessage));
        }

        // The view model is built by the factory lambda from the header and body chosen above, and
        // this method completes when the returned task does.
        await _windowShowingService.ShowAwaitableWindow<
            MigrationWarningDialogView,
            MigrationWarningDialogViewModel>(
            () => new MigrationWarningDialogViewModel
            {
                WarningHeader = header,
                WarningBody = body,
            }, ct);
    }

    /// <summary>
    /// Builds the access-denied text by checking diagnostics for the path itself first. Only when
    /// those give no hint and the path is a directory does it run a bounded subtree scan, whose
    /// culprit count replaces the default count of 1. With hints, the body gains the location, the
    /// hints and instructions for the Security tab; without them, just the generic sentence and
    /// location.
    /// </summary>
    private static string BuildAccessDeniedBody(string path)
    {
        string? hints = FormatAccessHints(AclHelper.ReadAccessDiagnostics(path));
        int blockedCount = 1;

        // Top-level read was clean. Walk a bounded slice of the subtree and report
        // whatever blocks we find so the user has something to act on instead of a
        // blanket "ask an admin".
        if (hints == null && System.IO.Directory.Exists(path))
        {
            // Results are capped at MaxCulpritsShown, and FormatCulpritHints uses reaching that
            // cap to decide whether to add its "beyond the scan limit" line.
            var culprits = AclHelper.FindAccessCulpritsInSubtree(path, MaxCulpritsShown, 1000);
            if (culprits.Count > 0)
            {
                hints = FormatCulpritHints(path, culprits);
                blockedCount = culprits.Count;
            }
        }

        string generic =
            $"EvriLix cannot access {blockedCount} item(s). It may be blocked by antivirus software, marked as read-only or current Windows account doesn't have permissions to modify it.";
        if (hints != null)
        {
            return generic
                + "\n\nItem(s) location:\n"
                + path
                + "\n\n"
                + hints
                + "\n\n"
                + "Right-click the item, select Properties, and navigate to the Security tab. Remove the deny rule, or clear the attribute, then retry.";
        }

        return generic
            + "\n\nItem(s) location:\n"
            + path;
    }

    /// <summary>
    /// Returns null when diagnostics are missing or list nothing, which is what makes
    /// BuildAccessDeniedBody fall back to the subtree scan. A vanished item short-circuits to one
    /// hint. Otherwise there is one bullet per attribute and per deny entry, so a read-only file
    /// with one Everyone deny gives two lines.
    /// </summary>
    private static string? FormatAccessHints(AccessDiagnostics? diagnostics)
    {
        if (diagnostics == null)
        {
            return null;
        }

        if (!diagnostics.Exists)
        {
            return "• The file or folder no longer exists at this path.";
        }

        var hints = new List<string>();
        if (diagnostics.IsReadOnly)
        {
            hints.Add("• Read-only attribute");
        }
        if (diagnostics.IsSystem)
        {
            hints.Add("• System attribute");
        }
        foreach (var deny in diagnostics.DenyAces)
        {
            string audience = deny.Audience == DenyAudience.Everyone ? "Everyone" : "your user";
            hints.Add($"• Deny on {audience}: {deny.Rights}");
        }

        return hints.Count == 0 ? null : string.Join("\n", hints);
    }

    /// <summary>
    /// Render the scan results into the dialog body. The scanner caps the walk at
    /// MaxCulpritsShown, so when the cap is hit we tell the user there may be more
    /// further down the tree rather than claiming this is the complete picture.
    /// </summary>
    private static string FormatCulpritHints(string rootPath, IReadOnlyList<AccessCulprit> culprits)
    {
        var lines = new List<string>
        {
            $"At least {culprits.Count} item(s) inside have restrictive access:",
        };
        foreach (var culprit in culprits)
        {
            // Paths are shown relative to the folder named in the dialog, so a culprit at
            // <root>\B\c.txt is listed as B\c.txt.
            string rel = System.IO.Path.GetRelativePath(rootPath, culprit.Path);
            if (culprit.Diagnostics == null)
            {
                // Reading the access info failed. Still report the path so the user
                // knows where to look.
                lines.Add($"• {rel} — could not read access info (security descriptor likely restricted).");
                continue;
            }

            var parts = new List<string>();
            if (culprit.Diagnostics.IsReadOnly)
            {
                parts.Add("Read-only attribute");
            }
            if (culprit.Diagnostics.IsSystem)
            {
                parts.Add("System attribute");
            }
            foreach (var deny in culprit.Diagnostics.DenyAces)
            {
                string audience = deny.Audience == DenyAudience.Everyone
                    ? "Everyone"
                    : "your user";
                parts.Add($"Deny on {audience}: {deny.Rights}");
            }
            lines.Add($"• {rel} — {string.Join("; ", parts)}");
        }
        // Hitting the cap (5 culprits) means the scan may have stopped early, so the list is
        // marked as possibly incomplete; 4 or fewer culprits get no such line.
        if (culprits.Count >= MaxCulpritsShown)
        {
            lines.Add("• Additional items beyond the scan limit may also be affected.");
        }
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Appends the processes holding the path open to a dialog body, or returns the body unchanged
    /// when none are found. If a directory has no direct holders, up to MaxSubtreeFilesProbed files
    /// from its subtree are checked instead, and the heading then says a file inside the folder is
    /// in use.
    /// </summary>
    private string AppendBlockers(string body, string path)
    {
        var blockers = _fileLockInspector.GetProcessesHoldingFile(path);
        string addendumPrefix = "File used by";

        // Folder conflicts: the reported path has no direct handle (only child files
        // carry them). Probe the subtree for any blockers before giving up.
        if (blockers.Count == 0 && System.IO.Directory.Exists(path))
        {
            var subtreeFiles = EnumerateSubtreeFiles(path, MaxSubtreeFilesProbed);
            // An empty or unreadable subtree yields no files, so the inspector is not asked again
            // and blockers stays empty.
            if (subtreeFiles.Count > 0)
            {
                blockers = _fileLockInspector.GetProcessesHoldingAnyOf(subtreeFiles);
                addendumPrefix = "File used by (a file inside this folder)";
            }
        }

        if (blockers.Count == 0)
        {
            return body;
        }

        // Group holders by sanitized process name so each name is listed once with
        // its PIDs.
        var names = blockers
            .GroupBy(h => SanitizeProcessName(h.ProcessName), StringComparer.OrdinalIgnoreCase)
            .Take(MaxBlockersShown)
            .Select(g => g.Key + " (PID " + string.Join(", ", g.Select(h => h.ProcessId)) + ")")
            .ToList();

        _logger.LogDebug("File blocked by {Count} process(es)", blockers.Count);

        // The overflow note is based on the raw holder count, not on groups, so 8 holders gives
        // "…and 3 more".
        string tail = blockers.Count > MaxBlockersShown
            ? $"\n• …and {blockers.Count - MaxBlockersShown} more"
            : string.Empty;

        return $"{body}\n\n{addendumPrefix}:\n• {string.Join("\n• ", names)}{tail}";
    }

    /// <summary>
    /// Walk the subtree of <paramref name="dir"/> and return up to <paramref name="maxFiles"/>
    /// file paths. Inaccessible entries are skipped instead of throwing.
    /// </summary>
    private IReadOnlyList<string> EnumerateSubtreeFiles(string dir, int maxFiles)
    {
        var paths = new List<string>();
        // AttributesToSkip None also includes hidden and system files, which the default options
        // skip, and IgnoreInaccessible lets the walk pass over folders it cannot open.
        var opts = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = System.IO.FileAttributes.None,
        };
        try
        {
            foreach (var f in System.IO.Directory.EnumerateFiles(dir, "*", opts))
            {
                // The lazy enumeration stops at the limit, so a large folder is not walked in
                // full.
                if (paths.Count >= maxFiles)
                {
                    break;
                }
                paths.Add(f);
            }
        }
        catch (Exception ex)
        {
            // A failure mid-walk still returns the files collected so far, so a partial list can
            // still be probed for holders.
            _logger.LogDebug(ex, "Subtree enumeration failed");
        }
        return paths;
    }


    /// <summary>
    /// Replaces every case-insensitive occurrence of the full path with its hashed form. An empty
    /// message or path returns the message unchanged, and text that quotes only part of the path
    /// keeps that part.
    /// </summary>
    private string ScrubPath(string message, string path)
    {
        if (string.IsNullOrEmpty(message) || string.IsNullOrEmpty(path))
        {
            return message;
        }

        string hashed = _pathHashConverter.GetHashedPath(path);
        return message.Replace(path, hashed, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Produces a MigrationDiagnosticsException whose message starts with the original type name,
    /// e.g. "IOException: ...", followed by the scrubbed text. The original exception object is not
    /// referenced by the result.
    /// </summary>
    private static Exception BuildScrubbedException(Exception original, string scrubbedMessage)
    {
        var scrubbed = new MigrationDiagnosticsException(
            original.GetType().Name + ": " + scrubbedMessage);

        // Preserve the original throw-site stack trace as informational, without ever exposing it for re-throw.
        if (!string.IsNullOrEmpty(original.StackTrace))
        {
            ExceptionDispatchInfo.SetRemoteStackTrace(scrubbed, original.StackTrace);
        }

        return scrubbed;
    }

    /// <summary>
    /// Anything to report goes out at error level, with no warning or info distinction. With no
    /// recorded warnings and null stats, nothing is logged or reported.
    /// </summary>
    public void ReportAbortedDiagnostics(MigrationStats? stats)
    {
        var diagnosticParts = BuildDiagnosticParts(stats);

        if (diagnosticParts.Count == 0)
        {
            return;
        }

        var message = "Migration aborted: " + string.Join(". ", diagnosticParts);
        _logger.LogWarning("Migration aborted diagnostics: {Details}", string.Join(". ", diagnosticParts));
        _exceptionHandler.HandleAsError(new MigrationAbortedException(message), message);
    }

    /// <summary>
    /// The first part, present only when warnings were recorded, totals all counts and lists keys
    /// by descending count, e.g. three file_in_use and one disk_full give "4 warning(s):
    /// file_in_use=3, disk_full=1". Non-null stats add a fixed set of further parts. The list is
    /// empty only with no warnings and null stats.
    /// </summary>
    private List<string> BuildDiagnosticParts(MigrationStats? stats)
    {
        var diagnosticParts = new List<string>();
        if (_errors.Count > 0)
        {
            var total = _errors.Values.Sum(e => e.Count);
            var summary = string.Join(", ",
                _errors.OrderByDescending(e => e.Value.Count)
                       .Select(e => $"{e.Key}={e.Value.Count}"));
            diagnosticParts.Add($"{total} warning(s): {summary}");
        }

        if (stats != null)
        {
            diagnosticParts.Add($"remote: {stats.RemoteNodeCount} nodes");
            diagnosticParts.Add($"sync root: {stats.TotalEntries} entries ({stats.Files} files, {stats.Directories} dirs)");
            diagnosticParts.Add($"placeholders: {stats.V3Placeholders} V3, {stats.NonPlaceholders} non-placeholder");
            diagnosticParts.Add($"converted: {stats.ConvertedToV4} to V4, {stats.MarkedInSync} in-sync");
            diagnosticParts.Add($"unmapped: {stats.UnmappedDehydrated} dehydrated deleted, {stats.UnmappedHydrated} hydrated reverted");
            diagnosticParts.Add($"miss reasons: lockerMissing={stats.UnmappedLockerMissing}, nodeNotInTree={stats.UnmappedNodeNotInTree}, ralveRiaNull={stats.UnmappedRalveRiaReturnedNull}");
            diagnosticParts.Add($"mapping mismatches: {stats.MappingMismatches}");
            diagnosticParts.Add($"converted-under-reverted-dir: {stats.MisplacedConverted}");
            diagnosticParts.Add($"dropped lockers: {stats.DroppedLockers}");
            diagnosticParts.Add($"conversion errors: {stats.ConversionErrors}");
            diagnosticParts.Add($"dir enumeration errors: {stats.DirectoryEnumerationErrors}");
            diagnosticParts.Add($"items moved: {stats.ItemsMoved} ({stats.MoveCollisionsDeconflicted} collider(s) moved aside)");
            diagnosticParts.Add($"timing: remote={stats.RemoteMigrationDuration}, local={stats.LocalMigrationDuration}");
        }

        return diagnosticParts;
    }

    /// <summary>
    /// Logs the parts, then reports through at most one handler level. It reports a warning when
    /// warnings were recorded or stats show conversion errors, enumeration errors, mapping
    /// mismatches or null-result misses; otherwise it reports info when stats exist.
    /// </summary>
    public void ReportDiagnostics(MigrationStats? stats = null)
    {
        var diagnosticParts = BuildDiagnosticParts(stats);

        if (diagnosticParts.Count == 0)
        {
            return;
        }

        _logger.LogInformation("Migration diagnostics: {Details}", string.Join(". ", diagnosticParts));

        bool hasIssues = _errors.Count > 0
            || (stats != null && (stats.ConversionErrors > 0
                || stats.DirectoryEnumerationErrors > 0
                || stats.MappingMismatches > 0
                || stats.UnmappedRalveRiaReturnedNull > 0));

        if (hasIssues)
        {
            var total = _errors.Values.Sum(e => e.Count);
            // When the issues come only from stats, total is 0 and the summary reads "silent
            // errors only".
            var summary = _errors.Count > 0
                ? string.Join(", ", _errors.OrderByDescending(e => e.Value.Count).Select(e => $"{e.Key}={e.Value.Count}"))
                : "silent errors only";
            var message = $"Migration had issues: {total} warning(s) [{summary}]";
            // The attached cause is the first "unexpected:" entry found while enumerating the
            // dictionary. If there is none, it is the stored exception of the key with the highest
            // count; with no recorded warnings, no cause is attached.
            var underlyingException = _errors.Count == 0
                ? null
                : _errors.Where(e => e.Key.StartsWith("unexpected:", StringComparison.Ordinal))
                         .Select(e => e.Value.Exception)
                         .FirstOrDefault() ?? _errors.MaxBy(e => e.Value.Count).Value.Exception;
            _exceptionHandler.HandleAsWarning(new MigrationDiagnosticsException(message, underlyingException), message);
            return;
        }

        if (stats != null)
        {
            var message = "Migration completed: " + string.Join(". ", diagnosticParts);
            _exceptionHandler.HandleAsInfo(new MigrationCompletedDiagnosticsException(message), message);
        }
    }
}

/// <summary>
/// Debug menu that does nothing when shown.
/// </summary>
internal class NoOpDebugMenu : IDebugMenu
{
    public void Show()
    {
    }
}
