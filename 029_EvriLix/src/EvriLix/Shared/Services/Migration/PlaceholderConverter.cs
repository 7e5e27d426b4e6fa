/*
 * Walks a directory tree depth-first from a root path and converts V3 cloud-filter placeholders
 * into V4 placeholders bound to journal nodes. Run pops directory frames from an explicit stack,
 * lists each directory through the drive handle by file id, and passes each entry to ConvertEntry.
 * ConvertEntry opens a metadata handle, skips hardlinks and non-placeholders, looks up the
 * migrated V4 node and classifies the result. A convertible entry goes to ConvertToV4; any other
 * placeholder is reverted or deleted. One run shares the stack, the set of already-marked node
 * ids, the deleted-placeholder list and the caller's stats object across all these calls.
 */
namespace EvriLix.Shared.Services.Migration;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Extensions;
using EvriLix.Shared.Services.IO.Enumeration;
using EvriLix.Shared.Services.TransparentLocker;
using EvriLix.Shared.Utility.Handles;

using Microsoft.Extensions.Logging;

/// <summary>
/// Holds only injected services; all per-run state lives in Run's locals and is passed down, so
/// separate Run calls do not share state.
/// </summary>
public class PlaceholderConverter
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ICloudFilterApiV4 _cloudFilterApiV4;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IMigratedNodeLookupService _migratedNodeLookupService;
    private readonly IMigrationInSyncEvaluator _inSyncEvaluator;
    private readonly IMigrationWarningService _migrationWarningService;
    private readonly IDebugDelayService _debugDelayService;

    private readonly ILogger<PlaceholderConverter> _logger;
    private readonly IExceptionHandler<PlaceholderConverter> _exceptionHandler;

    public PlaceholderConverter(
        ICloudFilterApi cloudFilterApi,
        ICloudFilterApiV4 cloudFilterApiV4,
        IFileOperationWrapper fileOperationWrapper,
        IRalveRiaJournalNodeOperations nodeOperations,
        IRalveRiaJournalInfo journalInfo,
        IMigratedNodeLookupService migratedNodeLookupService,
        IMigrationInSyncEvaluator inSyncEvaluator,
        IMigrationWarningService migrationWarningService,
        IDebugDelayService debugDelayService,
        ILogger<PlaceholderConverter> logger,
        IExceptionHandler<PlaceholderConverter> exceptionHandler
    ) {
        _cloudFilterApi = cloudFilterApi;
        _cloudFilterApiV4 = cloudFilterApiV4;
        _fileOperationWrapper = fileOperationWrapper;
        _nodeOperations = nodeOperations;
        _journalInfo = journalInfo;
        _migratedNodeLookupService = migratedNodeLookupService;
        _inSyncEvaluator = inSyncEvaluator;
        _migrationWarningService = migrationWarningService;
        _debugDelayService = debugDelayService;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public async Task Run(
        string myFilesPath,
        SafeHandleReference driveHandleReference,
        MigrationStats stats,
        Action<double> reportConvertProgress,
        CancellationToken cancellationToken
    ) {
        // The root is resolved to a file id because every directory is later opened by file id
        // relative to the drive handle, not by path.
        var myFilesFileId = _fileOperationWrapper.GetFileId(myFilesPath);

        var stack = new Stack<WalkFrame>();
        // The root frame expects the root journal id as the direct V4 parent, so top-level entries
        // are boundary-checked against the journal root.
        stack.Push(new WalkFrame(myFilesFileId, myFilesPath, _journalInfo.RootJournalId));

        // Filled only by successful deletes and used for one summary log line once the walk ends.
        var deletedPlaceholders = new List<(FileId FileId, Guid NodeId)>();
        // V4 node ids converted so far in this run; ClassifyLookup treats a later placeholder that
        // resolves to one of these ids as a Duplicate.
        var markedNodeIds = new HashSet<Guid>();

        // Progress is convertedCount / totalItems. For example, 50 conversions out of 200 known
        // items reports 0.25. A count of zero suppresses reporting rather than dividing by zero.
        var totalItems = _migratedNodeLookupService.Count;
        var convertedCount = 0;

        // Stack order makes the walk depth-first. Cancellation is checked here between directories
        // and again inside the entry loop, so a cancelled run stops partway through without an
        // error.
        while (stack.TryPop(out var dir) && !cancellationToken.IsCancellationRequested) {
            try {
                List<FileSystemEntry> entries;
                // The directory is opened by file id with wide sharing. Entries are copied into a
                // list before the handle is disposed, so the directory handle is closed before any
                // per-entry handles are opened.
                using (var handle = new SafeWin32FileHandle(driveHandleReference, dir.DirFileId, DesiredAccess.ReadData, FileShare.Read | FileShare.Write | FileShare.Delete, true, false, true))
                using (var handleReference = handle.GetReference()) {
                    entries = new SlimFileSystemEnumerable(handleReference).ToList();
                }

                foreach (var entry in entries) {
                    if (cancellationToken.IsCancellationRequested) {
                        break;
                    }
                    // Name surrogates such as symlinks and junctions are neither counted nor
                    // followed, so the walk cannot leave the tree or loop through a link.
                    if (ReparseTagFlags.IsNameSurrogate(entry.ReparsePointTag)) {
                        continue;
                    }
                    stats.TotalEntries++;
                    if (entry.Attributes.HasFlag(FileAttributesEx.Directory)) {
                        stats.Directories++;
                    } else {
                        stats.Files++;
                    }

                    await _debugDelayService.DelayAsync(DebugDelayPoint.ProcessingFile, cancellationToken).ConfigureAwait(false);

                    // Only a real conversion returns true. Reverted, deleted and skipped entries
                    // do not advance progress.
                    if (await ConvertEntry(entry, dir, driveHandleReference, stack, deletedPlaceholders, markedNodeIds, stats, cancellationToken)) {
                        convertedCount++;
                        if (totalItems > 0) {
                            reportConvertProgress((double)convertedCount / totalItems);
                        }
                    }
                }
            } catch (Exception e) {
                // A failure here abandons the rest of this directory, including subdirectories not
                // yet pushed. Frames already on the stack are still processed.
                stats.DirectoryEnumerationErrors++;
                _logger.LogWarning(e, "Failed to enumerate directory during placeholder conversion");
            }
        }

        // One aggregated log line is written instead of a line per deletion, and nothing is
        // written when no deletions happened.
        if (deletedPlaceholders.Count > 0) {
            _logger.LogInformation(
                "Deleted {Count} unmapped dehydrated placeholders [(FileId/NodeId): {Pairs}]",
                deletedPlaceholders.Count,
                string.Join(", ", deletedPlaceholders.Select(p => $"{p.FileId}/{p.NodeId}"))
            );
        }

        _logger.LogInformation("Placeholder conversion completed. Converted: {Converted}", convertedCount);
    }

    /// <summary>
    /// Returns true only when the entry was converted to V4. Every fallback, skip and error path
    /// returns false. Frames for subdirectories that still need walking are pushed onto the shared
    /// stack.
    /// </summary>
    private async Task<bool> ConvertEntry(
        FileSystemEntry entry,
        WalkFrame parentFrame,
        SafeHandleReference driveHandleReference,
        Stack<WalkFrame> stack,
        List<(FileId, Guid deletedNodeId)> deletedPlaceholders,
        HashSet<Guid> markedNodeIds,
        MigrationStats stats,
        CancellationToken cancellationToken
    ) {
        // An enumerator should never yield dot entries. They are reported and skipped, because
        // combining them into childPath would point back at the directory itself or at its parent.
        if (entry.Name is "." or "..") {
            _exceptionHandler.HandleAsError(new InvalidOperationException(
                $"Enumerator surfaced `{entry.Name}` FileId={entry.FileId} " +
                $"ParentDirFileId={parentFrame.DirFileId} Attrs=0x{(uint)entry.Attributes:X8} " +
                $"ReparseTag=0x{entry.ReparsePointTag:X8}"
            ));
            return false;
        }
        var childPath = Path.Combine(parentFrame.DirPath, entry.Name);
        // The delete is deferred until after the try block so that childHandle has been disposed
        // first. That handle is opened without delete sharing, so deleting while it is open would
        // fail.
        var needsDelete = false;
        var deletedNodeId = Guid.Empty;

        try {
            // May retry indefinitely; see AcquireMetadataHandle for which errors end the attempt.
            using var childHandle = await AcquireMetadataHandle(driveHandleReference, entry.FileId, childPath, cancellationToken);

            // 1. Skip hardlinked files
            if (!entry.Attributes.HasFlag(FileAttributesEx.Directory) && _fileOperationWrapper.GetHandleInfo(childHandle).NumberOfLinks > 1) {
                stats.NonPlaceholders++;
                _logger.LogWarning("Skipping hardlinked file during migration FileId={FileId}", entry.FileId);
                return false;
            }

            // 2. Can we capture V3 placeholder info from the entry?
            var v3Info = _cloudFilterApi.TryGetBasicPlaceholderInfo(childHandle);
            // A non-placeholder directory is still walked, because placeholders may be nested
            // below it. Its frame has no expected parent, so entries inside it get no boundary
            // check.
            if (v3Info is null) {
                stats.NonPlaceholders++;
                if (entry.Attributes.HasFlag(FileAttributesEx.Directory)) {
                    stack.Push(new WalkFrame(entry.FileId, childPath, null));
                }
                return false;
            }
            stats.V3Placeholders++;

            var lookup = await _migratedNodeLookupService.FindMigratedNode(v3Info.FileIdentity, cancellationToken);
            var (outcome, sanityReason) = ClassifyLookup(lookup, v3Info, entry, markedNodeIds);

            if (outcome == LookupOutcome.Convertible) {
                var v4Node = lookup.Node!;
                // A case-insensitive name difference is only logged. Conversion continues with the
                // V4 node's identity.
                if (!string.Equals(entry.Name, v4Node.Name, StringComparison.OrdinalIgnoreCase)) {
                    stats.NameMismatches++;
                    _logger.LogInformation(
                        "V3→V4 name mismatch FileId={FileId} V3 NodeId={V3NodeId} V4 NodeId={V4NodeId} V4 JournalId={JournalId}",
                        entry.FileId, v3Info.FileIdentity.Id, v4Node.NodeId, v4Node.Reference.JournalId
                    );
                    _logger.LogDebug("V3→V4 name mismatch names: entry=`{EntryName}` node=`{NodeName}`", entry.Name, v4Node.Name);
                }

                // A misplaced node is still converted. ConvertToV4 then clears in-sync and skips
                // marking it in-sync.
                var misplaced = await IsBoundaryMisplaced(v4Node, parentFrame.ExpectedV4ParentNodeId);
                if (misplaced) {
                    stats.MisplacedConverted++;
                }

                // The id is added before conversion starts. If ConvertToV4 throws, a later
                // placeholder that resolves to the same node is still classified as a Duplicate.
                markedNodeIds.Add(v4Node.NodeId);

                // The V3 in-sync state is read here, before UpdatePlaceholder replaces the
                // placeholder identity.
                var wasInSync = v3Info.InSyncState == FileInSyncState.InSync;
                return await ConvertToV4(entry,  childPath, childHandle, v4Node, wasInSync, misplaced, stack, stats, cancellationToken);
            }

            RecordNonConvertibleOutcome(outcome, sanityReason, lookup, v3Info, entry, stats);
            var action = ClassifyFallback(entry);
            // Duplicates are already counted as DuplicatePlaceholders, so they are not counted
            // again as unmapped.
            if (outcome != LookupOutcome.Duplicate) {
                IncrementUnmappedStat(action, stats);
            }

            // V3 fallback, recovery and cleanup logic
            switch (action) {
                // A reverted directory becomes an ordinary directory but is still walked, with no
                // expected parent, because it may contain placeholders.
                case FallbackAction.DirRevertRecurse:
                    _logger.LogDebug("Reverting unmapped/duplicate directory placeholder FileId={FileId} V3 NodeId={NodeId}", entry.FileId, v3Info.FileIdentity.Id);
                    _cloudFilterApi.RevertPlaceholder(childHandle);
                    stack.Push(new WalkFrame(entry.FileId, childPath, null));
                    break;
                // Offline files are dehydrated, so the file is deleted instead of reverted. The
                // delete happens later, once the handle is closed.
                case FallbackAction.DeleteDehydrated:
                    needsDelete = true;
                    deletedNodeId = v3Info.FileIdentity.Id;
                    break;
                // A hydrated file is reverted in place, which keeps its content as an ordinary
                // file.
                case FallbackAction.RevertHydrated:
                    _logger.LogDebug("Reverting unmapped/duplicate hydrated placeholder FileId={FileId} V3 NodeId={NodeId}", entry.FileId, v3Info.FileIdentity.Id);
                    _cloudFilterApi.RevertPlaceholder(childHandle);
                    break;
            }
        } catch (Exception e) {
            // Any failure in the steps above leaves the entry as it was, apart from changes
            // already applied before the exception.
            stats.ConversionErrors++;
            _logger.LogWarning(e, "Failed to process entry FileId={FileId} during placeholder conversion", entry.FileId);
        }

        if (needsDelete) {
            try {
                File.Delete(childPath);
                deletedPlaceholders.Add((entry.FileId, deletedNodeId));
            } catch (Exception e) {
                stats.ConversionErrors++;
                _logger.LogWarning(e, "Failed to delete unmapped dehydrated placeholder FileId={FileId} V3 NodeId={NodeId}", entry.FileId, deletedNodeId);
            }
        }
        // Reached only on fallback or error paths, so it always reports no conversion.
        return false;
    }

    /// <summary>
    /// The order of checks sets which outcome wins. A missing node is Missing; a node that fails
    /// sanity is SanityFailed even if it is also already marked. Duplicate covers both nodes marked
    /// in this run and nodes that already carry LocalNodeInfo.
    /// </summary>
    private static (LookupOutcome, SanityReason) ClassifyLookup(
        MigratedNodeLookup lookup,
        BasicPlaceholderInfo<FileIdentity> v3Info,
        FileSystemEntry entry,
        HashSet<Guid> markedNodeIds
    ) {
        var v4Node = lookup.Node;
        if (v4Node is null) {
            return (LookupOutcome.Missing, SanityReason.Ok);
        }

        var sanityReason = CheckSanity(v3Info, v4Node, entry);
        if (sanityReason != SanityReason.Ok) {
            return (LookupOutcome.SanityFailed, sanityReason);
        }

        if (markedNodeIds.Contains(v4Node.NodeId) || v4Node.LocalNodeInfo is not null) {
            return (LookupOutcome.Duplicate, SanityReason.Ok);
        }

        return (LookupOutcome.Convertible, SanityReason.Ok);
    }

    /// <summary>
    /// The directory check runs first, so a directory that also has the Offline attribute is still
    /// reverted and walked, never deleted.
    /// </summary>
    private static FallbackAction ClassifyFallback(FileSystemEntry entry) {
        if (entry.Attributes.HasFlag(FileAttributesEx.Directory)) {
            return FallbackAction.DirRevertRecurse;
        }
        if (entry.Attributes.HasFlag(FileAttributesEx.Offline)) {
            return FallbackAction.DeleteDehydrated;
        }
        return FallbackAction.RevertHydrated;
    }

    /// <summary>
    /// Convertible has no case here because ConvertEntry handles it before calling this method.
    /// </summary>
    private void RecordNonConvertibleOutcome(
        LookupOutcome outcome,
        SanityReason sanityReason,
        MigratedNodeLookup lookup,
        BasicPlaceholderInfo<FileIdentity> v3Info,
        FileSystemEntry entry,
        MigrationStats stats
    ) {
        switch (outcome) {
            case LookupOutcome.Duplicate:
                stats.DuplicatePlaceholders++;
                _logger.LogWarning(
                    "Duplicate V3 placeholder resolves to already-marked V4 node FileId={FileId} V3 LockerId={LockerId} V3 NodeId={V3NodeId} V4 NodeId={V4NodeId}",
                    entry.FileId, v3Info.FileIdentity.LockerId, v3Info.FileIdentity.Id, lookup.Node!.NodeId
                );
                break;
            case LookupOutcome.SanityFailed:
                stats.MappingMismatches++;
                LogSanityMismatch(sanityReason, v3Info, lookup.Node!, entry);
                break;
            case LookupOutcome.Missing:
                IncrementMissCounter(lookup, stats);
                break;
        }
    }

    /// <summary>
    /// Only called for a SanityFailed outcome, so SanityReason.Ok is not handled.
    /// </summary>
    private void LogSanityMismatch(SanityReason reason, BasicPlaceholderInfo<FileIdentity> v3Info, Node v4Node, FileSystemEntry entry) {
        switch (reason) {
            case SanityReason.TypeMismatch:
                _logger.LogWarning(
                    "V3→V4 mapping mismatch (type) FileId={FileId} V3 LockerId={LockerId} V3 NodeId={V3NodeId} V4 NodeId={V4NodeId}: entry dir={EntryDir}, node dir={NodeDir}",
                    entry.FileId, v3Info.FileIdentity.LockerId, v3Info.FileIdentity.Id, v4Node.NodeId,
                    entry.Attributes.HasFlag(FileAttributesEx.Directory), v4Node.NodeType == NodeType.Directory
                );
                break;
            case SanityReason.SizeMismatch:
                _logger.LogWarning(
                    "V3→V4 mapping mismatch (size) FileId={FileId} V3 LockerId={LockerId} V3 NodeId={V3NodeId} V4 NodeId={V4NodeId}: entry={EntrySize}, node={NodeSize}",
                    entry.FileId, v3Info.FileIdentity.LockerId, v3Info.FileIdentity.Id, v4Node.NodeId, entry.Length, v4Node.Size
                );
                break;
        }
    }

    /// <summary>
    /// DirRevertRecurse and RevertHydrated both count as UnmappedHydrated, so reverted directories
    /// show up under that counter.
    /// </summary>
    private static void IncrementUnmappedStat(FallbackAction action, MigrationStats stats) {
        if (action == FallbackAction.DeleteDehydrated) {
            stats.UnmappedDehydrated++;
        } else {
            stats.UnmappedHydrated++;
        }
    }

    /// <summary>
    /// Type is checked first, then size. Size is compared only for files that are dehydrated or in
    /// sync. For example, a dehydrated file of length 0 against a node of size 1024 gives
    /// SizeMismatch, while a hydrated, not-in-sync file of any length passes.
    /// </summary>
    private static SanityReason CheckSanity(BasicPlaceholderInfo<FileIdentity> v3Info, Node v4Node, FileSystemEntry entry) {
        var entryIsDir = entry.Attributes.HasFlag(FileAttributesEx.Directory);
        var nodeIsDir = v4Node.NodeType == NodeType.Directory;
        if (entryIsDir != nodeIsDir) {
            return SanityReason.TypeMismatch;
        }

        // Dehydrated and in-sync files must report the same size as the V4 node.
        var isDehydrated = entry.Attributes.HasFlag(FileAttributesEx.Offline);
        if (!entryIsDir && (isDehydrated || v3Info.InSyncState == FileInSyncState.InSync) && entry.Length != v4Node.Size) {
            return SanityReason.SizeMismatch;
        }

        return SanityReason.Ok;
    }

    /// <summary>
    /// The ancestor chain ends with the node itself, so the element at [^2] is its direct parent.
    /// For a chain [root, A, node] the parent is A. A missing chain or a chain shorter than two
    /// entries counts as misplaced. A frame with no expected parent skips the check entirely.
    /// </summary>
    private async Task<bool> IsBoundaryMisplaced(Node v4Node, Guid? expectedV4ParentNodeId) {
        // A node whose direct V4 parent differs from the expected parent is treated as misplaced.
        if (expectedV4ParentNodeId is not { } expected) {
            return false;
        }
        var ancestors = await _nodeOperations.GetNodeAncestors(v4Node).ConfigureAwait(false);
        if (ancestors is null) {
            _logger.LogInformation(
                "Boundary check (misplaced): GetNodeAncestors returned null for node `{NodeId}` in journal `{JournalId}`. Expected parent `{Expected}`",
                v4Node.NodeId, v4Node.Reference.JournalId, expected
            );
            return true;
        }
        if (ancestors.Length < 2) {
            _logger.LogInformation(
                "Boundary check (misplaced): node `{NodeId}` has no V4 parent (ancestor chain length {Length}). Expected parent `{Expected}`",
                v4Node.NodeId, ancestors.Length, expected
            );
            return true;
        }
        var directV4Parent = ancestors[^2];
        if (directV4Parent.NodeId == expected) {
            _logger.LogDebug(
                "Boundary check ok: node `{NodeId}` direct parent matches expected `{Expected}` (chain length {Length})",
                v4Node.NodeId, expected, ancestors.Length
            );
            return false;
        }
        _logger.LogInformation(
            "Boundary check (misplaced): node `{NodeId}` direct V4 parent is `{ActualParent}` but expected `{Expected}` (chain length {Length})",
            v4Node.NodeId, directV4Parent.NodeId, expected, ancestors.Length
        );
        return true;
    }

    /// <summary>
    /// Any miss value not listed here leaves every counter unchanged.
    /// </summary>
    private static void IncrementMissCounter(MigratedNodeLookup lookup, MigrationStats stats) {
        switch (lookup.Miss) {
            case EvriLix.Shared.Contracts.Migration.MigratedNodeMiss.LockerMissing:
                stats.UnmappedLockerMissing++;
                break;
            case EvriLix.Shared.Contracts.Migration.MigratedNodeMiss.NodeNotInTree:
                stats.UnmappedNodeNotInTree++;
                break;
            case EvriLix.Shared.Contracts.Migration.MigratedNodeMiss.RalveRiaReturnedNull:
                stats.UnmappedRalveRiaReturnedNull++;
                break;
        }
    }

    /// <summary>
    /// Runs in this order: rewrite the placeholder identity, mark the node with the file id, push a
    /// directory frame, then decide the in-sync state. Returns true even when the node is
    /// misplaced.
    /// </summary>
    private async Task<bool> ConvertToV4(
        FileSystemEntry entry,
        string childPath,
        SafeWin32FileHandle childHandle,
        Node v4Node,
        bool wasInSync,
        bool misplaced,
        Stack<WalkFrame> stack,
        MigrationStats stats,
        CancellationToken cancellationToken
    ) {
        // For a misplaced node, ClearInsync makes sure the new identity is not left reporting
        // in-sync.
        _cloudFilterApiV4.UpdatePlaceholder(childHandle, new PlaceholderUpdateData<FileIdentityV4> {
            FileIdentity = v4Node.ToIdentity(),
            UpdateFlags = misplaced ? CfUpdateFlags.ClearInsync : CfUpdateFlags.None
        });

        await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeMarkNode, cancellationToken).ConfigureAwait(false);

        // Recording the file id in LocalNodeInfo is what makes ClassifyLookup treat any later
        // placeholder for this node as a Duplicate.
        await _nodeOperations.MarkNode(v4Node, new LocalNodeInfo { FileId = entry.FileId }, null).ConfigureAwait(false);

        // Converted directories are walked with their V4 node as the expected parent.
        if (entry.Attributes.HasFlag(FileAttributesEx.Directory)) {
            // The frame carries this node's id as the expected parent, so the boundary check
            // applies to every child of a converted directory.
            stack.Push(new WalkFrame(entry.FileId, childPath, v4Node.NodeId));
        }

        await _debugDelayService.DelayAsync(DebugDelayPoint.AfterMarkNodeBeforeInSync, cancellationToken).ConfigureAwait(false);

        // The conversion is counted before the in-sync decision, so misplaced nodes are counted
        // too.
        stats.ConvertedToV4++;

        if (misplaced) {
            // Misplaced nodes keep their current hydration state and are not marked in-sync.
            return true;
        }

        // An entry that was in sync under V3 is marked in sync directly. Otherwise the evaluator
        // decides from the entry, its path, whether it is dehydrated, the V4 node and the open
        // handle.
        if (wasInSync) {
            _cloudFilterApiV4.SetInSyncState(childHandle, true);
            stats.MarkedInSync++;
        } else if (await _inSyncEvaluator.ShouldSetInSync(new MigrationItemContext {
            FileId = entry.FileId,
            Path = childPath,
            Entry = entry,
            IsDehydrated = entry.Attributes.HasFlag(FileAttributesEx.Offline),
            V4Node = v4Node,
        }, childHandle, cancellationToken)) {
            _cloudFilterApiV4.SetInSyncState(childHandle, true);
            stats.MarkedInSync++;
        }

        return true;
    }

    /// <summary>
    /// Opens the entry with no data access, for metadata only. Cancellation, file-not-found and
    /// invalid-parameter errors end the attempt. Any other error is logged, a warning is shown for
    /// the path, and the open is retried with no attempt limit.
    /// </summary>
    private async Task<SafeWin32FileHandle> AcquireMetadataHandle(SafeHandleReference driveHandle, FileId fileId, string path, CancellationToken ct) {
        for (;;) {
            try {
                return new SafeWin32FileHandle(driveHandle, fileId, 0, FileShare.ReadWrite, true, false, true);
            } catch (OperationCanceledException) {
                throw;
            } catch (FileNotFoundException) {
                throw;
            } catch (IOException e) when (e.HResult.IsWin32Error(Windows.Win32.Foundation.WIN32_ERROR.ERROR_INVALID_PARAMETER)) {
                throw;
            } catch (Exception e) {
                _logger.LogWarning(e, "Failed to acquire metadata handle FileId={FileId}", fileId);
                await _migrationWarningService.ShowWarningFor(e, path, ct);
            }
        }
    }

    /// <summary>
    /// Result of matching a V3 placeholder to a migrated V4 node. Only Convertible leads to
    /// conversion.
    /// </summary>
    private enum LookupOutcome {
        Convertible,
        Duplicate,
        SanityFailed,
        Missing,
    }

    /// <summary>
    /// Why a found V4 node was rejected. Ok means the type and size checks passed.
    /// </summary>
    private enum SanityReason {
        Ok,
        TypeMismatch,
        SizeMismatch,
    }

    /// <summary>
    /// What happens to a placeholder that was not converted. The choice depends only on the entry's
    /// Directory and Offline attributes.
    /// </summary>
    private enum FallbackAction {
        DirRevertRecurse,
        DeleteDehydrated,
        RevertHydrated,
    }
    
    /// <summary>
    /// One pending directory. A null ExpectedV4ParentNodeId turns off the boundary check for that
    /// directory's entries.
    /// </summary>
    private readonly record struct WalkFrame(
        FileId DirFileId,
        string DirPath,
        Guid? ExpectedV4ParentNodeId
    );
}
