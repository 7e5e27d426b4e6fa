using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Operations.Local;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using Windows.Win32;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.SyncEngine.Core;

/// <summary>
/// Classifies and dispatches journal change entries to the operation system.
///
/// Two handling paths based on reparse classification:
/// - <b>Tracked</b> (cloud placeholder): dispatch hydration change handling
/// - <b>Untracked</b> (anything else not excluded): dispatch reconcile handling
/// </summary>
class JournalEventClassifier
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IActivityLog _activityLog;
    private readonly ILogger<JournalEventClassifier> _logger;

    public JournalEventClassifier(ISyncRootPathProvider pathProvider, IFileOperationWrapper fileOperationWrapper, IActivityLog activityLog, ILogger<JournalEventClassifier> logger)
    {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _activityLog = activityLog;
        _logger = logger;
    }

    /// <summary>
    /// Processes a batch of journal changes.
    /// Filters out system files and excluded reparse points and dispatches the rest.
    ///
    /// Untracked entries whose parent is a regular directory contained in the same
    /// batch are suppressed; DirectoryScan picks them up instead.
    /// </summary>
    public void ProcessJournalBatch(JournalChange[] batch, IOperationRequestor requestor)
    {
        try
        {
            _logger.LogDebug("Received batch of {Count} journal changes", batch.Length);

            // Null until the batch holds at least one non-reparse directory, so most batches skip
            // the set entirely.
            HashSet<FileId>? newDirIds = null;

            // First pass must finish before any dispatch: a child can appear in the batch before
            // its new parent, and the suppression check needs every new directory id up front.
            foreach (var entry in batch)
            {
                var isRegular = (entry.Attributes & FileAttributesEx.FILE_ATTRIBUTE_REPARSE_POINT) == 0;
                var isDir = (entry.Attributes & FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY) != 0;
                if (isRegular && isDir)
                {
                    (newDirIds ??= new()).Add(entry.FileId);
                }
            }

            int suppressedCount = 0;
            foreach (var entry in batch)
            {
                // Exclude system-marked files from tracking
                if (TryExcludeSystemFile(entry)) continue;

                // Classify by reparse tag when the reparse-point attribute is set.
                // - cloud placeholder tag                             → tracked
                // - mount/symlink/junction (surrogate reparse tag)    → exclude (don't dispatch)
                // - other reparse tag or no reparse point attribute   → untracked
                var reparseClassification = ClassifyReparseEntry(entry);
                if (reparseClassification == ReparseClassification.Excluded) continue;

                // Logged after exclusion, so system files and surrogate links never reach the
                // activity log.
                _activityLog.LogJournalChange(entry.FileId, entry.ParentId, entry.Changes, entry.Attributes);

                if (reparseClassification == ReparseClassification.CloudPlaceholder)
                {
                    ProcessTrackedJournalEntry(entry, requestor);
                }
                else
                {
                    // Only untracked entries are suppressed; placeholders under a new directory
                    // are still dispatched.
                    if (newDirIds != null && newDirIds.Contains(entry.ParentId))
                    {
                        suppressedCount++;
                        continue;
                    }
                    ProcessUntrackedJournalEntry(entry, requestor);
                }
            }

            if (suppressedCount > 0)
            {
                _logger.LogDebug("Suppressed {Count} child-of-new-dir reconcile dispatches; DirectoryScan will pick them up", suppressedCount);
            }
        }
        catch (Exception ex)
        {
            // A failure ends the rest of the batch; entries already dispatched stay dispatched and
            // the exception never reaches the watcher.
            _logger.LogError(ex, "Something went wrong during processing of journal change");
        }
    }

    /// <summary>
    /// Processes a journal entry for a cloud placeholder.
    /// Dispatches proactive hydrate, dehydrate, and/or reconcile.
    /// </summary>
    private void ProcessTrackedJournalEntry(JournalChange entry, IOperationRequestor requestor)
    {
        // Hydration and SecureDelete are dropped before the empty check, so an entry carrying only
        // those flags dispatches nothing.
        var effectiveChanges = entry.Changes & ~(FileJournalChangeType.Hydration | FileJournalChangeType.SecureDelete);

        // The old-name half of a rename is skipped; the entry for the new name carries the work.
        if (effectiveChanges.HasFlag(FileJournalChangeType.RenameOldName) || effectiveChanges == 0)
        {
            return;
        }

        // Diagnostic trace: one line per dispatched journal entry.
        _logger.LogDebug(
            "Journal tracked: `{FileId}` changes={Changes} raw={RawReason} attrs={Attributes}",
            entry.FileId, entry.Changes, entry.RawReason, entry.Attributes);

        var hasDataCreation = effectiveChanges.HasFlag(FileJournalChangeType.DataCreation) ||
                              effectiveChanges.HasFlag(FileJournalChangeType.DataOverwrite);

        // Pin-state handling applies to files only; directories and secure-deleted entries fall
        // straight through to reconcile.
        if (!entry.Changes.HasFlag(FileJournalChangeType.SecureDelete) &&
            !entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY))
        {
            var hasManual = (entry.Attributes & FileAttributesEx.FILE_ATTRIBUTE_PINNED) != 0;
            var hasAuto = (entry.Attributes & FileAttributesEx.FILE_ATTRIBUTE_UNPINNED) != 0;
            var isOffline = (entry.Attributes & FileAttributesEx.FILE_ATTRIBUTE_OFFLINE) != 0;

            // With both pin bits set, only a hydrate is queued, and only when offline; the entry
            // then still goes on to reconcile.
            if (hasManual && hasAuto)
            {
                if (isOffline)
                {
                    requestor.RequestSpecificOperation<ProactiveHydrateInput>(new ProactiveHydrateInput
                    {
                        FileId = entry.FileId
                    });
                }
            }
            else if (hasManual && isOffline)
            {
                requestor.RequestSpecificOperation<ProactiveHydrateInput>(new ProactiveHydrateInput { FileId = entry.FileId });

                // A pin-only change needs no reconcile, but new or overwritten data still does.
                if (!hasDataCreation)
                {
                    return;
                }
            }
            else if (hasAuto && !isOffline)
            {
                requestor.RequestSpecificOperation<DehydrateInput>(new DehydrateInput { FileId = entry.FileId });

                if (!hasDataCreation)
                {
                    return;
                }
            }
        }

        requestor.RequestSpecificOperation<ReconcileFromLocalInput>(new ReconcileFromLocalInput
        {
            FileId = entry.FileId,
            Reason = $"Journal: {entry.Changes}",
            IsDirectory = entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY)
        });
    }

    /// <summary>
    /// Processes a journal entry for a file that is not a cloud placeholder.
    /// Dispatches reconcile handling.
    /// </summary>
    private void ProcessUntrackedJournalEntry(JournalChange entry, IOperationRequestor requestor)
    {
        // Unlike the tracked path, an entry with no change flags is still reconciled here.
        if (entry.Changes.HasFlag(FileJournalChangeType.RenameOldName))
        {
            return;
        }

        _logger.LogDebug(
            "Journal untracked: `{FileId}` changes={Changes} raw={RawReason} attrs={Attributes}",
            entry.FileId, entry.Changes, entry.RawReason, entry.Attributes);

        requestor.RequestSpecificOperation<ReconcileFromLocalInput>(new ReconcileFromLocalInput
        {
            FileId = entry.FileId,
            Reason = $"Journal untracked: {entry.Changes}",
            IsDirectory = entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY)
        });
    }

    /// <summary>
    /// Checks if the journal entry is for a system-marked file and excludes it from tracking.
    /// Returns true if the file was excluded (caller should skip further processing).
    /// </summary>
    private bool TryExcludeSystemFile(JournalChange entry)
    {
        if (!entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_SYSTEM))
            return false;

        // Default access with full sharing opens the entry without taking a data lock; the reparse
        // point itself is opened, so links are not followed.
        using var handle = _pathProvider.OpenHandle(
            entry.FileId,
            default(DesiredAccess),
            FileShare.ReadWrite | FileShare.Delete,
            backupSemantics: true,
            isAsync: false,
            throwOnError: false,
            openReparsePoint: true);

        // When the handle cannot be opened the pin is skipped, yet the entry is still reported as
        // excluded.
        if (!handle.IsInvalid)
        {
            // Recursive, so the children of a system directory are excluded with it.
            PInvoke.CfSetPinState(handle, CF_PIN_STATE.CF_PIN_STATE_EXCLUDED, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE);
        }
        return true;
    }

    // Outcomes:
    //   Regular          → no FILE_ATTRIBUTE_REPARSE_POINT bit; treat as native file.
    //   CloudPlaceholder → reparse point AND tag is a cloud tag; tracked.
    //   Excluded         → reparse point AND surrogate tag (mount point, symlink, junction);
    //                      excluded from sync (don't dispatch).
    //   OtherReparse     → any other reparse point, or one whose tag could not be read.
    private enum ReparseClassification
    {
        Regular,
        CloudPlaceholder,
        Excluded,
        OtherReparse,
    }

    /// <summary>
    /// Classifies a journal entry by its reparse tag: cloud placeholder → CloudPlaceholder,
    /// mount-point/symlink/junction → Excluded, other reparse point → OtherReparse,
    /// no reparse point attribute → Regular.
    /// </summary>
    private ReparseClassification ClassifyReparseEntry(JournalChange entry)
    {
        if (!entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_REPARSE_POINT))
        {
            return ReparseClassification.Regular;
        }

        // Sharing flags match the system-file path so that a handle held elsewhere does not block
        // classification.
        using var handle = _pathProvider.OpenHandle(
            entry.FileId,
            default(DesiredAccess),
            FileShare.Read | FileShare.Write | FileShare.Delete,
            backupSemantics: true,
            isAsync: false,
            throwOnError: false,
            openReparsePoint: true);

        // A file already gone or locked is treated as untracked, so it still gets reconciled.
        if (handle.IsInvalid)
        {
            return ReparseClassification.OtherReparse;
        }

        uint tag;
        try
        {
            tag = _fileOperationWrapper.GetHandleInfo(handle).ReparsePointTag;
        }
        catch (Exception e)
        {
            _logger.LogInformation(e, "Failed to read reparse tag for `{FileId}`", entry.FileId);
            return ReparseClassification.OtherReparse;
        }

        // Surrogate tags: mount points, symbolic links, junctions.
        // Pin as Excluded so they are not tracked or hydrated.
        if (ReparseTagFlags.IsNameSurrogate(tag))
        {
            // Best-effort pin-Excluded; the result is not checked —
            // the file is excluded either way.
            PInvoke.CfSetPinState(
                handle,
                CF_PIN_STATE.CF_PIN_STATE_EXCLUDED,
                CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_NONE);

            _logger.LogDebug(
                "Excluded reparse-link journal entry `{FileId}` tag=0x{Tag:X8}",
                entry.FileId,
                tag);

            return ReparseClassification.Excluded;
        }

        return ReparseTagFlags.IsCloud(tag)
            ? ReparseClassification.CloudPlaceholder
            : ReparseClassification.OtherReparse;
    }

}
