/*
 * Filters a batch of change-journal entries and routes each one into operation requests. Each
 * batch is read twice. The first pass collects directories that carry no reparse attribute. The
 * second hands each entry to TryProcessEntry, which drops system files and name-surrogate links,
 * sends cloud placeholders down the tracked path and other items down the untracked path, and
 * skips untracked children of the collected directories. A failing entry is counted instead of
 * stopping the batch, and the count is reported once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Windows.Win32;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.SyncEngine;

/// <summary>
/// Classifies drained USN batches under Cloud Files rules: an item already under the Cloud Filter
/// is "tracked", any other item is "untracked", and system files and name-surrogate links are
/// excluded before any downstream handling.
/// </summary>
internal class JournalEventClassifier
{
    /// <summary>
    /// Opens handles by file id for the reparse-tag read and the pin-state changes.
    /// </summary>
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IActivityLog _activityLog;
    private readonly IExceptionHandler<JournalEventClassifier> _exceptionHandler;
    private readonly ILogger<JournalEventClassifier> _logger;

    public JournalEventClassifier(
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IActivityLog activityLog,
        IExceptionHandler<JournalEventClassifier> exceptionHandler,
        ILogger<JournalEventClassifier> logger)
    {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _activityLog = activityLog;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    /// <summary>
    /// Requests go through the requestor in batch order, one entry at a time. Any exception
    /// escaping the two passes is reported through the exception handler instead of propagating.
    /// </summary>
    public void ProcessJournalBatch(JournalChange[] batch, IOperationRequestor requestor)
    {
        try
        {
            _logger.LogDebug("Received batch of {Count} journal changes", batch.Length);

            // The guard keeps the joined description of every entry from being built unless trace
            // logging is on.
            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace("[BATCH] {Changes}", string.Join(" | ", batch.Select(entry => $"`{entry.FileId}` {entry.Changes} raw={entry.RawReason} attrs={entry.Attributes} parent=`{entry.ParentId}`")));
            }

            // Directories in this batch that are not reparse points are new, untracked directories.
            // Untracked children directly under them are suppressed here; the directory scan picks them up.
            var newUntrackedParents = new HashSet<FileId>();
            // For example, a batch holding a new plain directory D and a file F whose ParentId is
            // D puts D in the set, so F is counted as suppressed instead of dispatched.
            foreach (var entry in batch)
            {
                bool notReparse = (entry.Attributes & FileAttributesEx.ReparsePoint) == 0;
                bool dir = (entry.Attributes & FileAttributesEx.Directory) != 0;
                if (notReparse && dir)
                {
                    newUntrackedParents.Add(entry.FileId);
                }
            }

            int suppressed = 0;
            int dropped = 0;
            foreach (var entry in batch)
            {
                // TryProcessEntry catches its own exceptions, so a failing entry only increments
                // dropped and the loop goes on.
                if (!TryProcessEntry(entry, newUntrackedParents, requestor, ref suppressed))
                {
                    dropped++;
                }
            }

            if (suppressed > 0)
            {
                _logger.LogDebug("Suppressed {Count} child-of-new-dir reconcile dispatches; DirectoryScan will pick them up", suppressed);
            }

            if (dropped > 0)
            {
                // One error is raised per batch, carrying the dropped count against the batch
                // size, e.g. "2 of 50 journal changes could not be processed".
                _exceptionHandler.HandleAsError(
                    new JournalBatchException($"{dropped} of {batch.Length} journal changes could not be processed"),
                    "Journal changes dropped; the periodic scan is the only thing that still covers them");
            }
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Journal batch processing failed");
        }
    }

    /// <summary>
    /// Handles one journal change in isolation; a failure is logged and reported as dropped rather
    /// than abandoning the remainder of the batch.
    /// </summary>
    /// <returns><see langword="false"/> when the change could not be processed.</returns>
    private bool TryProcessEntry(JournalChange entry, HashSet<FileId> newUntrackedParents, IOperationRequestor requestor, ref int suppressed)
    {
        try
        {
            // System files are excluded before the reparse check, so they never reach the activity
            // log or any dispatch.
            if (TryExcludeSystemFile(entry))
            {
                return true;
            }

            var reparse = ClassifyReparseEntry(entry);
            if (reparse is ReparseClassification.Excluded)
            {
                return true;
            }

            _activityLog.LogJournalChange(entry.FileId, entry.ParentId, entry.Changes, entry.Attributes);

            if (reparse is ReparseClassification.CloudPlaceholder)
            {
                ProcessTrackedJournalEntry(entry, requestor);
            }
            else if (newUntrackedParents.Contains(entry.ParentId))
            {
                // Only untracked entries are suppressed; a cloud placeholder under a new directory
                // is still dispatched above.
                suppressed++;
            }
            else
            {
                // Regular items take this path, and so do reparse points that are not cloud
                // placeholders, including those whose tag could not be read.
                ProcessUntrackedJournalEntry(entry, requestor);
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Journal change for `{FileId}` could not be processed, changes={Changes}", entry.FileId, entry.Changes);
            return false;
        }
    }

    private void ProcessTrackedJournalEntry(JournalChange entry, IOperationRequestor requestor)
    {
        // Deletes and changes that carry nothing but security or close bits are not dispatched.
        var importantChange = entry.Changes & ~(FileJournalChangeType.SecurityChange | FileJournalChangeType.Close);
        // Security and Close bits are masked out first. For example, SecurityChange plus Close
        // gives zero and nothing is dispatched, while DataChange plus Close still proceeds.
        if (importantChange.HasFlag(FileJournalChangeType.FileDelete) || importantChange == 0)
        {
            return;
        }

        _logger.LogDebug("Journal tracked: `{FileId}` changes={Changes} raw={RawReason} attrs={Attributes}", entry.FileId, entry.Changes, entry.RawReason, entry.Attributes);

        // Computed from the unmasked changes; it decides whether a hydrate or dehydrate request is
        // followed by a reconcile.
        var contentChange = entry.Changes.HasFlag(FileJournalChangeType.BasicInfoChange)
            || entry.Changes.HasFlag(FileJournalChangeType.DataChange);
        // Pin handling applies only to files, and only when the change carries no security bit.
        if (!entry.Changes.HasFlag(FileJournalChangeType.SecurityChange) && !entry.Attributes.HasFlag(FileAttributesEx.Directory))
        {
            bool pinned = (entry.Attributes & FileAttributesEx.Pinned) != 0;
            bool unpinned = (entry.Attributes & FileAttributesEx.Unpinned) != 0;
            bool bothPinStates = pinned && unpinned;
            bool offline = (entry.Attributes & FileAttributesEx.Offline) != 0;

            // With both pin attributes set, a hydrate is requested only if the file is offline,
            // and control always falls through to the reconcile request below.
            if (bothPinStates)
            {
                if (offline)
                {
                    requestor.RequestSpecificOperation<ProactiveHydrateInput>(new ProactiveHydrateInput
                    {
                        FileId = entry.FileId,
                    });
                }
            }
            // Hydrate branch: a pinned placeholder that is still offline.
            else if (pinned && offline)
            {
                requestor.RequestSpecificOperation<ProactiveHydrateInput>(new ProactiveHydrateInput
                {
                    FileId = entry.FileId,
                });
                // Without a basic-info or data change, the hydrate request is the only dispatch;
                // with one, the reconcile below is requested as well.
                if (!contentChange)
                {
                    return;
                }
            }
            // Dehydrate branch: an unpinned placeholder whose content is still on disk.
            else if (unpinned && !offline)
            {
                requestor.RequestSpecificOperation<DehydrateInput>(new DehydrateInput
                {
                    FileId = entry.FileId,
                });
                // Same rule as the hydrate branch: a reconcile follows only when content or basic
                // info changed.
                if (!contentChange)
                {
                    return;
                }
            }
        }

        // Reached for directories, security changes, pin combinations matching no branch, and pin
        // branches that carry a content change.
        requestor.RequestSpecificOperation<ReconcileFromLocalInput>(new ReconcileFromLocalInput
        {
            FileId = entry.FileId,
            Reason = $"Journal: {entry.Changes}",
            IsDirectory = entry.Attributes.HasFlag(FileAttributesEx.Directory),
        });
    }

    /// <summary>
    /// No bits are masked here, unlike the tracked path, so an untracked entry with only Close or
    /// SecurityChange is still reconciled.
    /// </summary>
    private void ProcessUntrackedJournalEntry(JournalChange entry, IOperationRequestor requestor)
    {
        // Deletes of untracked items are not dispatched.
        if (entry.Changes.HasFlag(FileJournalChangeType.FileDelete))
        {
            return;
        }

        _logger.LogDebug("Journal untracked: `{FileId}` changes={Changes} raw={RawReason} attrs={Attributes}", entry.FileId, entry.Changes, entry.RawReason, entry.Attributes);

        requestor.RequestSpecificOperation<ReconcileFromLocalInput>(new ReconcileFromLocalInput
        {
            FileId = entry.FileId,
            Reason = $"Journal untracked: {entry.Changes}",
            IsDirectory = entry.Attributes.HasFlag(FileAttributesEx.Directory),
        });
    }

    /// <summary>
    /// A refused pin change is only logged as a warning; the caller still treats the entry as
    /// excluded.
    /// </summary>
    private void LogIfPinRefused(global::Windows.Win32.Foundation.HRESULT result, FileId fileId)
    {
        if (result.Failed)
        {
            _logger.LogWarning("CfSetPinState refused for `{FileId}`: hr=0x{HResult:X8}", fileId, result.Value);
        }
    }

    /// <summary>
    /// Returns true for any entry with the System attribute, so the entry leaves further handling
    /// even when the handle fails to open or the recursive pin change is refused.
    /// </summary>
    private bool TryExcludeSystemFile(JournalChange entry)
    {
        if (!entry.Attributes.HasFlag(FileAttributesEx.System))
        {
            return false;
        }

        using var handle = _pathProvider.OpenHandle(entry.FileId, DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete, isFile: true, createDirIfNotExist: false, deleteWithHandle: false, reparse: true);
        if (!handle.IsInvalid)
        {
            var excluded = PInvoke.CfSetPinState(handle, CF_PIN_STATE.CF_PIN_STATE_EXCLUDED, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE);
            LogIfPinRefused(excluded, entry.FileId);
        }

        return true;
    }

    private ReparseClassification ClassifyReparseEntry(JournalChange entry)
    {
        if (!entry.Attributes.HasFlag(FileAttributesEx.ReparsePoint))
        {
            return ReparseClassification.Regular;
        }

        using var handle = _pathProvider.OpenHandle(entry.FileId, DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete, isFile: true, createDirIfNotExist: false, deleteWithHandle: false, reparse: true);
        if (handle.IsInvalid)
        {
            // A handle that cannot be opened or a tag that cannot be read yields OtherReparse,
            // which TryProcessEntry routes to the untracked path.
            return ReparseClassification.OtherReparse;
        }

        uint reparseTag;
        try
        {
            reparseTag = _fileOperationWrapper.GetHandleInfo(handle).ReparsePointTag;
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Failed to read reparse tag for `{FileId}`", entry.FileId);
            return ReparseClassification.OtherReparse;
        }

        // Name-surrogate links are excluded without the recurse flag and reported as Excluded
        // whether or not the pin change succeeded.
        if (ReparseTagFlags.IsNameSurrogate(reparseTag))
        {
            var excluded = PInvoke.CfSetPinState(handle, CF_PIN_STATE.CF_PIN_STATE_EXCLUDED, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_NONE);
            LogIfPinRefused(excluded, entry.FileId);
            _logger.LogDebug("Excluded reparse-link journal entry `{FileId}` tag=0x{Tag:X8}", entry.FileId, reparseTag);
            return ReparseClassification.Excluded;
        }

        // Only a cloud tag marks an entry as tracked; any other reparse tag is OtherReparse.
        return ReparseTagFlags.IsCloud(reparseTag) ? ReparseClassification.CloudPlaceholder : ReparseClassification.OtherReparse;
    }

    private enum ReparseClassification
    {
        Regular,
        CloudPlaceholder,
        Excluded,
        OtherReparse,
    }
}
