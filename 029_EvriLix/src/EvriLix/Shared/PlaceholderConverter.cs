/*
 * Walks a directory tree depth-first from a root path and re-points each V3 cloud-filter
 * placeholder at its matching V4 node; anything it cannot re-point is reverted or deleted instead.
 * Run drives a stack of WalkFrame items and hands each enumerated entry to ConvertEntry.
 * ConvertEntry classifies the lookup result through ClassifyLookup and CheckSanity, then either
 * calls ConvertToV4 or takes a fallback chosen by ClassifyFallback. Several things are shared
 * across one run: the walk stack, the set of V4 node ids already marked (used to detect
 * duplicates), the list of deleted placeholders logged at the end, and the MigrationStats
 * counters. Failures on a directory or an entry are counted and logged, and the walk moves on;
 * only cancellation ends it early.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Win32.Foundation;
using System.IO;
using WIN32_ERROR = Windows.Win32.Foundation.WIN32_ERROR;
using EvriLix.Shared.Contracts.UI;
using IMigrationWarningService = EvriLix.Shared.Contracts.IMigrationWarningService;

namespace EvriLix.Shared;

#pragma warning disable MA0136 // Raw string contains an implicit end of line character

/// <summary>
/// Walks the V3 <c>MyFiles</c> folder and converts V3 placeholders to V4 by:
/// <list type="number">
///   <item>Looking up the matching V4 node for the placeholder's V3 file identity.</item>
///   <item>Calling UpdatePlaceholder with the V4 identity and marking the node with its LocalNodeInfo.</item>
///   <item>Restoring the InSync state where the item was in sync on V3 or its content can be trusted.</item>
/// </list>
/// Single-pass, best-effort by design: any failure leaves the placeholder as-is.
/// </summary>
public class PlaceholderConverter
{
    /// <summary>
    /// The V3 API reads placeholder info and reverts placeholders, while the V4 API rewrites
    /// identities and sets the InSync state.
    /// </summary>
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ICloudFilterApiV4 _cloudFilterApiV4;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    /// <summary>
    /// Used both to read a node's ancestor chain for the boundary check and to mark a converted
    /// node with its local FileId.
    /// </summary>
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly IRalveRiaJournalInfo _journalInfo;
    /// <summary>
    /// Its Count is the denominator for progress reporting, and FindMigratedNode resolves a V3 file
    /// identity to a node or to a miss reason.
    /// </summary>
    private readonly IMigratedNodeLookupService _migratedNodeLookupService;
    private readonly IMigrationInSyncEvaluator _inSyncEvaluator;
    private readonly IMigrationWarningService _migrationWarningService;
    /// <summary>
    /// Awaited between conversion steps, with the run's cancellation token passed through.
    /// </summary>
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
        IExceptionHandler<PlaceholderConverter> exceptionHandler)
    {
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

    /// <summary>
    /// Reports progress as converted entries over the lookup service's Count; for example, 50
    /// conversions against a Count of 200 report 0.25. Entries that are skipped, reverted or
    /// deleted do not advance the progress value.
    /// </summary>
    public async Task Run(
        string myFilesPath,
        SafeHandleReference driveHandleReference,
        MigrationStats stats,
        Action<double> reportConvertProgress,
        CancellationToken cancellationToken)
    {
        var myFilesRoot = _fileOperationWrapper.GetFileId(myFilesPath);
        var walkStack = new Stack<WalkFrame>();
        // The root frame carries RootJournalId as its expected parent, so entries directly under
        // the root are boundary-checked against it.
        walkStack.Push(new WalkFrame(myFilesRoot, myFilesPath, _journalInfo.RootJournalId));
        var deletedPlaceholders = new List<(FileId FileId, Guid NodeId)>();
        var markedNodeIds = new HashSet<Guid>();
        var totalItems = _migratedNodeLookupService.Count;
        var convertedCount = 0;
        // LIFO popping makes the walk depth-first. Cancellation is checked here between
        // directories and again before each entry.
        while (walkStack.TryPop(out var dir) && !cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Snapshot the enumeration before the loop body so the open handle closes before
                // we recurse into subdirectories.
                List<FileSystemEntry> children;
                using (var drive = _fileOperationWrapper.OpenHandle(driveHandleReference, dir.DirFileId, DesiredAccess.GENERIC_READ, FileShare.Read | FileShare.Write | FileShare.Delete))
                using (var driveReference = drive.GetReference())
                    children = new SlimFileSystemEnumerable(driveReference)
                    .ToList();

                foreach (var entry in children)
                {
                    if (cancellationToken.IsCancellationRequested) break;
                    // Name surrogates such as symbolic links and junctions are skipped before any
                    // counting, so the walk never follows them into other trees.
                    if (ReparseTagFlags.IsNameSurrogate(entry.ReparsePointTag)) continue;

                    // Counted before conversion is attempted, so these totals include entries that
                    // later fail or are skipped.
                    stats.TotalEntries++;
                    if (entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY)) stats.Directories++;
                    else stats.Files++;

                    await _debugDelayService.DelayAsync(DebugDelayPoint.DuringPlaceholderLookup, cancellationToken)
                        .ConfigureAwait(false);
                    if (await ConvertEntry(entry, dir, driveHandleReference, walkStack, deletedPlaceholders, markedNodeIds, stats, cancellationToken))
                    {
                        convertedCount++;
                        // Guards the ratio against a zero Count, which would otherwise report an
                        // infinite progress value.
                        if (totalItems > 0)
                        {
                            reportConvertProgress((double)convertedCount / totalItems);
                        }
                    }
                }
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                // The directory's unprocessed children and its whole subtree are skipped.
                // UnconvertedItems is left alone when the directory itself disappeared during the
                // walk.
                stats.DirectoryEnumerationErrors++;
                if (!EntryVanished(ex)) stats.UnconvertedItems++;
                _logger.LogWarning(ex, "Failed to enumerate directory during placeholder conversion FileId={FileId}", dir.DirFileId);
            }
        }

        // Deleted placeholders are reported once, as a single message listing every FileId/NodeId
        // pair.
        if (deletedPlaceholders.Count > 0)
        {
            _logger.LogInformation(
                "Deleted {Count} unmapped dehydrated placeholders [(FileId/NodeId): {Pairs}]",
                deletedPlaceholders.Count,
                string.Join(", ", deletedPlaceholders.Select(p => $"{p.FileId}/{p.NodeId}")));
        }
        _logger.LogInformation("Placeholder conversion completed. Converted: {Converted}", convertedCount);
    }

    /// <summary>
    /// Processes a single directory entry. Returns true if the entry was converted to a V4 placeholder.
    /// For directories, pushes the subdirectory to the stack for recursion.
    /// </summary>
    private async Task<bool> ConvertEntry(
        FileSystemEntry entry,
        WalkFrame parentFrame,
        SafeHandleReference driveHandleReference,
        Stack<WalkFrame> stack,
        List<(FileId FileId, Guid NodeId)> deletedPlaceholders,
        HashSet<Guid> markedNodeIds,
        MigrationStats stats,
        CancellationToken cancellationToken)
    {
        // A "." or ".." entry would combine into a path naming the directory itself or its parent,
        // so it is reported as a critical error and skipped.
        switch (entry.Name)
        {
            case ".":
            case "..":
                _exceptionHandler.HandleAsError(
                    new InvalidOperationException(
                        $"Enumerator surfaced `{entry.Name}` FileId={entry.FileId} " +
                        $"ParentDirFileId={parentFrame.DirFileId} Attrs=0x{(uint)entry.Attributes:X8} " +
                        $"ReparseTag=0x{entry.ReparsePointTag:X8}"),
                    critical: true);
                return false;
        }

        var childPath = Path.Combine(parentFrame.DirPath, entry.Name);
        // Deletion is deferred until after the try block so the child handle opened inside it has
        // already been disposed when File.Delete runs.
        var needsDelete = false;
        var deletedNodeId = default(Guid);

        try
        {
            // Blocks, retrying with a user warning, until a handle opens or a not-found or
            // invalid-parameter error is thrown.
            using var childHandle = await AcquireMetadataHandle(driveHandleReference, entry.FileId, childPath, cancellationToken);

            // Only files are checked for multiple links. A hardlinked file is left untouched and
            // is not counted as unconverted.
            if (!entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY) &&
                _fileOperationWrapper.GetHandleInfo(childHandle).NumberOfLinks > 1)
            {
                stats.HardlinkedSkipped++;
                _logger.LogWarning(
                    "Skipping hardlinked file during migration FileId={FileId}",
                    entry.FileId);
                return false;
            }

            var v3Info = _cloudFilterApi.TryGetBasicPlaceholderInfo(childHandle);
            // A non-placeholder directory is still walked, but with a null expected parent, so its
            // children skip the boundary check.
            if (v3Info == null)
            {
                stats.NonPlaceholders++;
                if (entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY))
                    stack.Push(new WalkFrame(entry.FileId, childPath, null));
                return false;
            }
            stats.V3Placeholders++;

            var lookup = await _migratedNodeLookupService.FindMigratedNode(v3Info.FileIdentity, cancellationToken);
            var (outcome, sanityReason) = ClassifyLookup(lookup, v3Info, entry, markedNodeIds);
            if (outcome == LookupOutcome.Convertible)
            {
                var v4Node = lookup.Node!;
                // A name difference is logged but does not block conversion. The names themselves
                // go to the debug level only.
                if (!string.Equals(entry.Name, v4Node.Name, StringComparison.OrdinalIgnoreCase))
                {
                    stats.NameMismatches++;
                    _logger.LogInformation(
                        "V3→V4 name mismatch FileId={FileId} V3 NodeId={V3NodeId} V4 NodeId={V4NodeId} V4 JournalId={JournalId}",
                        entry.FileId, v3Info.FileIdentity.Id, v4Node.NodeId, v4Node.Reference.JournalId);
                    _logger.LogDebug(
                        "V3→V4 name mismatch names: entry=`{EntryName}` node=`{NodeName}`",
                        entry.Name, v4Node.Name);
                }

                // A misplaced item is still converted, but ConvertToV4 clears its InSync state and
                // skips restoring it.
                var misplaced = await IsBoundaryMisplaced(v4Node, parentFrame.ExpectedV4ParentNodeId);
                if (misplaced) stats.MisplacedConverted++;

                // The node is recorded before ConvertToV4 runs, so a later placeholder resolving
                // to the same node is classed as Duplicate even if this conversion throws.
                markedNodeIds.Add(v4Node.NodeId);

                // Read from the V3 info captured before UpdatePlaceholder replaces the identity.
                var wasInSync = v3Info.InSyncState == FileInSyncState.InSync;
                return await ConvertToV4(entry, childPath, childHandle, v4Node, wasInSync, misplaced, stack, stats, cancellationToken);
            }

            RecordNonConvertibleOutcome(outcome, sanityReason, lookup, v3Info, entry, stats);

            var fallback = ClassifyFallback(entry);
            // Duplicates are already counted in DuplicatePlaceholders. Missing and SanityFailed
            // outcomes are counted both in their own bucket and as unmapped.
            if (outcome != LookupOutcome.Duplicate) IncrementUnmappedStat(fallback, stats);
            switch (fallback)
            {
                // The directory stops being a placeholder but is still descended into, with a null
                // expected parent.
                case FallbackAction.DirRevertRecurse:
                    _logger.LogDebug(
                        "Reverting unmapped/duplicate directory placeholder FileId={FileId} V3 NodeId={NodeId}",
                        entry.FileId, v3Info.FileIdentity.Id);
                    _cloudFilterApi.RevertPlaceholder(childHandle);
                    stack.Push(new WalkFrame(entry.FileId, childPath, null));
                    break;

                // OFFLINE marks a dehydrated file with no local content. It is deleted after the
                // handle is released, below.
                case FallbackAction.DeleteDehydrated:
                    needsDelete = true;
                    deletedNodeId = v3Info.FileIdentity.Id;
                    break;

                // A hydrated file keeps its local content and simply stops being a placeholder.
                case FallbackAction.RevertHydrated:
                    _logger.LogDebug(
                        "Reverting unmapped/duplicate hydrated placeholder FileId={FileId} V3 NodeId={NodeId}",
                        entry.FileId, v3Info.FileIdentity.Id);
                    _cloudFilterApi.RevertPlaceholder(childHandle);
                    break;
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            // Any failure leaves the placeholder as it was. An entry removed mid-walk counts as an
            // error but not as unconverted.
            stats.ConversionErrors++;
            if (!EntryVanished(ex)) stats.UnconvertedItems++;
            _logger.LogWarning(ex, "Failed to process entry FileId={FileId} during placeholder conversion", entry.FileId);
        }

        if (needsDelete)
        {
            try
            {
                // Runs only for a dehydrated file from the fallback path; the pair is recorded
                // only if the delete succeeds.
                File.Delete(childPath);
                deletedPlaceholders.Add((entry.FileId, deletedNodeId));
            }
            catch (Exception ex)
            {
                stats.ConversionErrors++;
                if (!EntryVanished(ex)) stats.UnconvertedItems++;
                _logger.LogWarning(
                    ex,
                    "Failed to delete unmapped dehydrated placeholder FileId={FileId} V3 NodeId={NodeId}",
                    entry.FileId, deletedNodeId);
            }
        }

        // Every path that did not go through ConvertToV4 reports no conversion, including
        // deletions, reverts and caught errors.
        return false;
    }

    /// <summary>
    /// Not-found exceptions, and IOExceptions carrying ERROR_INVALID_PARAMETER, are treated as the
    /// entry having disappeared. Callers then skip the UnconvertedItems count.
    /// </summary>
    internal static bool EntryVanished(Exception ex) =>
        ex is FileNotFoundException or DirectoryNotFoundException ||
        (ex is IOException io && io.HResult.IsWin32Error(WIN32_ERROR.ERROR_INVALID_PARAMETER));

    /// <summary>
    /// Pure outcome of a placeholder→V4 node lookup. Splits the lookup result into orthogonal
    /// outcome (<see cref="LookupOutcome"/>) and sanity-rejection reason (<see cref="SanityReason"/>)
    /// so callers can switch on a clean enum for stat recording and use the reason for diagnostic logging.
    /// </summary>
    private static (LookupOutcome outcome, SanityReason sanityReason) ClassifyLookup(
        MigratedNodeLookup lookup,
        BasicPlaceholderInfo<FileIdentity> v3Info,
        FileSystemEntry entry,
        HashSet<Guid> markedNodeIds)
    {
        // Checks run in a fixed order, so a node that is both already marked and of the wrong type
        // is reported as SanityFailed, not Duplicate.
        var node = lookup.Node;
        if (node is null)
            return (LookupOutcome.Missing, SanityReason.Ok);

        var sanityReason = CheckSanity(v3Info, node, entry);
        if (sanityReason != SanityReason.Ok)
            return (LookupOutcome.SanityFailed, sanityReason);

        // A node already carrying LocalNodeInfo counts as a duplicate even when it was not marked
        // during this run.
        if (markedNodeIds.Contains(node.NodeId) || node.LocalNodeInfo is not null)
            return (LookupOutcome.Duplicate, SanityReason.Ok);

        return (LookupOutcome.Convertible, SanityReason.Ok);
    }

    /// <summary>
    /// Directories always revert and recurse, whatever their OFFLINE flag. Files split on OFFLINE
    /// between deletion and revert.
    /// </summary>
    private static FallbackAction ClassifyFallback(FileSystemEntry entry)
    {
        if (entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY))
            return FallbackAction.DirRevertRecurse;

        return entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_OFFLINE)
            ? FallbackAction.DeleteDehydrated
            : FallbackAction.RevertHydrated;
    }

    /// <summary>
    /// Increments the outcome-bucket counter for the verdict and emits the outcome-specific log line
    /// (duplicate warning, or sanity-mismatch breakdown). Missing outcomes are recorded by
    /// <see cref="IncrementMissCounter"/>.
    /// </summary>
    private void RecordNonConvertibleOutcome(
        LookupOutcome outcome,
        SanityReason sanityReason,
        MigratedNodeLookup lookup,
        BasicPlaceholderInfo<FileIdentity> v3Info,
        FileSystemEntry entry,
        MigrationStats stats)
    {
        // Only called for non-convertible outcomes. Missing outcomes are bucketed by their miss
        // reason.
        switch (outcome)
        {
            case LookupOutcome.Duplicate:
                stats.DuplicatePlaceholders++;
                _logger.LogWarning(
                    "Duplicate V3 placeholder resolves to already-marked V4 node FileId={FileId} V3 LockerId={LockerId} V3 NodeId={V3NodeId} V4 NodeId={V4NodeId}",
                    entry.FileId,
                    v3Info.FileIdentity.LockerId,
                    v3Info.FileIdentity.Id,
                    lookup.Node!.NodeId);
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

    private void LogSanityMismatch(
        SanityReason reason,
        BasicPlaceholderInfo<FileIdentity> v3Info,
        Node v4Node,
        FileSystemEntry entry)
    {
        // Only the two failure reasons log anything; Ok produces no output.
        switch (reason)
        {
            case SanityReason.TypeMismatch:
                _logger.LogWarning(
                    "V3→V4 mapping mismatch (type) FileId={FileId} V3 LockerId={LockerId} V3 NodeId={V3NodeId} V4 NodeId={V4NodeId}: entry dir={EntryDir}, node dir={NodeDir}",
                    entry.FileId,
                    v3Info.FileIdentity.LockerId,
                    v3Info.FileIdentity.Id,
                    v4Node.NodeId,
                    entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY),
                    v4Node.NodeType == NodeType.Dir);
                break;
            case SanityReason.SizeMismatch:
                _logger.LogWarning(
                    "V3→V4 mapping mismatch (size) FileId={FileId} V3 LockerId={LockerId} V3 NodeId={V3NodeId} V4 NodeId={V4NodeId}: entry={EntrySize}, node={NodeSize}",
                    entry.FileId,
                    v3Info.FileIdentity.LockerId,
                    v3Info.FileIdentity.Id,
                    v4Node.NodeId,
                    entry.Length,
                    v4Node.Size);
                break;
        }
    }

    /// <summary>
    /// Reverted directories fall into the hydrated bucket, since only DeleteDehydrated counts as
    /// dehydrated.
    /// </summary>
    private static void IncrementUnmappedStat(FallbackAction action, MigrationStats stats)
    {
        if (action == FallbackAction.DeleteDehydrated)
            stats.UnmappedDehydrated++;
        else
            stats.UnmappedHydrated++;
    }

    /// <summary>
    /// Returns SanityReason.Ok when both match, TypeMismatch/SizeMismatch otherwise. Sized by Entry.Length
    /// only for files that are dehydrated or were in sync on V3.
    /// </summary>
    private static SanityReason CheckSanity(BasicPlaceholderInfo<FileIdentity> v3Info, Node v4Node, FileSystemEntry entry)
    {
        // Type is compared first; a file-versus-directory difference wins over any size
        // difference.
        var entryIsDir = entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY);
        var nodeIsDir = v4Node.NodeType == NodeType.Dir;
        if (entryIsDir != nodeIsDir) return SanityReason.TypeMismatch;

        var entryIsCloud = entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_OFFLINE);
        // Size is trusted only for dehydrated files or files in sync on V3. For example, a
        // hydrated, not-in-sync file of 120 bytes against a node size of 100 passes, while the
        // same file with OFFLINE set fails.
        if (!entryIsDir && (entryIsCloud || v3Info.InSyncState == FileInSyncState.InSync)
                          && entry.Length != v4Node.Size)
            return SanityReason.SizeMismatch;

        return SanityReason.Ok;
    }

    /// <summary>
    /// True if the V4 boundary node's direct parent isn't the expected EvriLix parent —
    /// i.e. this V3 item needs its V4 cloud state cleaned up even if everything else looks convertible.
    /// </summary>
    private async Task<bool> IsBoundaryMisplaced(Node v4Node, Guid? expectedV4ParentNodeId)
    {
        // A null expected parent means no check is made, and the item is never reported as
        // misplaced.
        if (expectedV4ParentNodeId is not { } expectedV4Parent) return false;

        // The chain is read with the node itself last and its direct parent second to last. For
        // example, for the chain [root, A, node], index ^2 is A.
        var ancestors = await _nodeOperations.GetNodeAncestors(v4Node).ConfigureAwait(false);
        // When no ancestor chain is available, the item is treated as misplaced rather than
        // assumed correct.
        if (ancestors is null)
        {
            _logger.LogInformation(
                "Boundary check (misplaced): GetNodeAncestors returned null for node `{NodeId}` in journal `{JournalId}`. Expected parent `{Expected}`",
                v4Node.NodeId, v4Node.Reference.JournalId, expectedV4Parent);
            return true;
        }

        if (ancestors.Length < 2)
        {
            _logger.LogInformation(
                "Boundary check (misplaced): node `{NodeId}` has no V4 parent (ancestor chain length {Length}). Expected parent `{Expected}`",
                v4Node.NodeId, ancestors.Length, expectedV4Parent);
            return true;
        }

        var directParent = ancestors[^2];
        if (directParent.NodeId == expectedV4Parent)
        {
            _logger.LogDebug(
                "Boundary check ok: node `{NodeId}` direct parent matches expected `{Expected}` (chain length {Length})",
                v4Node.NodeId, expectedV4Parent, ancestors.Length);
            return false;
        }

        _logger.LogInformation(
            "Boundary check (misplaced): node `{NodeId}` direct V4 parent is `{ActualParent}` but expected `{Expected}` (chain length {Length})",
            v4Node.NodeId, directParent.NodeId, expectedV4Parent, ancestors.Length);
        return true;
    }

    private static void IncrementMissCounter(MigratedNodeLookup lookup, MigrationStats stats)
    {
        // Miss values other than these three increment no counter.
        switch (lookup.Miss)
        {
            case MigratedNodeMiss.NeverScanned:
                stats.UnmappedLockerMissing++;
                break;
            case MigratedNodeMiss.NodeNotInTree:
                stats.UnmappedNodeNotInTree++;
                break;
            case MigratedNodeMiss.RalveRiaReturnedNull:
                stats.UnmappedRalveRiaReturnedNull++;
                break;
        }
    }

    /// <summary>
    /// The order matters: the identity is rewritten first, then the node is marked, and InSync is
    /// restored last. A subdirectory is pushed with this node's id, so its children are
    /// boundary-checked against it.
    /// </summary>
    private async Task<bool> ConvertToV4(
        FileSystemEntry entry,
        string childPath,
        SafeHandle childHandle,
        Node v4Node,
        bool wasInSync,
        bool misplaced,
        Stack<WalkFrame> stack,
        MigrationStats stats,
        CancellationToken cancellationToken)
    {
        // Replace the V3 identity with the V4 node's identity; a misplaced item also loses its InSync state.
        _cloudFilterApiV4.UpdatePlaceholder(childHandle, new PlaceholderUpdateData<FileIdentityV4>
        {
            FileIdentity = v4Node.ToIdentity(),
            UpdateFlags = misplaced ? CfUpdateFlags.CF_UPDATE_FLAG_CLEAR_IN_SYNC : CfUpdateFlags.CF_UPDATE_FLAG_NONE,
        });
        await _debugDelayService.DelayAsync(DebugDelayPoint.AfterUpdatePlaceholder, cancellationToken)
            .ConfigureAwait(false);

        // The stored FileId links the V4 node to this local entry; ClassifyLookup treats any node
        // carrying it as a duplicate.
        await _nodeOperations.MarkNode(v4Node,
            new LocalNodeInfo { FileId = entry.FileId }).ConfigureAwait(false);
        if (entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY))
            stack.Push(new WalkFrame(entry.FileId, childPath, v4Node.NodeId));

        await _debugDelayService.DelayAsync(DebugDelayPoint.AfterMarkNode, cancellationToken)
            .ConfigureAwait(false);

        stats.ConvertedToV4++;

        // A misplaced item is left out of sync.
        if (misplaced) return true;

        // Restore InSync without a content round trip when the item was already in-sync on V3.
        if (wasInSync)
        {
            // Skips the evaluator, because the V3 state already said the content matched.
            _cloudFilterApiV4.SetInSyncState(childHandle, true);
            stats.MarkedInSync++;
        }
        // Otherwise the evaluator decides whether the local item can be marked in-sync.
        else if (await _inSyncEvaluator.ShouldSetInSync(
            new MigrationItemContext
            {
                FileId = entry.FileId,
                Path = childPath,
                Entry = entry,
                IsDehydrated = entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_OFFLINE),
                V4Node = v4Node,
            },
            childHandle,
            cancellationToken))
        {
            // Reached only when the item was not in sync on V3 and the evaluator approves it for
            // the now-V4 placeholder.
            _cloudFilterApiV4.SetInSyncState(childHandle, true);
            stats.MarkedInSync++;
        }

        return true;
    }

    /// <summary>
    /// Opens the entry with no data access rights, only for metadata and placeholder calls. The
    /// loop ends only by returning a handle or by one of the rethrown exceptions.
    /// </summary>
    private async Task<SafeHandle> AcquireMetadataHandle(
        SafeHandleReference driveHandle, FileId fileId, string path, CancellationToken ct)
    {
        while (true)
        {
            try
            {
                return _fileOperationWrapper.OpenHandle(driveHandle, fileId, default(DesiredAccess), FileShare.ReadWrite);
            }
            catch (OperationCanceledException) { throw; }
            catch (FileNotFoundException) { throw; }
            catch (IOException io) when (io.HResult.IsWin32Error(WIN32_ERROR.ERROR_INVALID_PARAMETER)) { throw; }
            catch (Exception ex)
            {
                // After the warning is shown, the open is retried, so a persistent error keeps
                // this entry waiting on the warning service.
                _logger.LogWarning(ex, "Failed to acquire metadata handle FileId={FileId}", fileId);
                await _migrationWarningService.ShowWarningFor(ex, path, ct);
            }
        }
    }

    /// <summary>
    /// One item in the strictly depth-first migration walk.
    /// <see cref="WalkFrame.ExpectedV4ParentNodeId"/> = <see langword="null"/>
    /// means the entries of this directory get no boundary check.
    /// </summary>
    private readonly record struct WalkFrame(
        FileId DirFileId,
        string DirPath,
        Guid? ExpectedV4ParentNodeId);

    /// <summary>
    /// Chosen from the entry's attributes alone, by ClassifyFallback.
    /// </summary>
    private enum FallbackAction
    {
        DirRevertRecurse = 0,
        DeleteDehydrated = 1,
        RevertHydrated = 2,
    }

    /// <summary>
    /// Ordered as ClassifyLookup evaluates them: Missing first, then SanityFailed, then Duplicate,
    /// with Convertible last.
    /// </summary>
    private enum LookupOutcome
    {
        Convertible = 0,
        Duplicate = 1,
        SanityFailed = 2,
        Missing = 3,
    }

    /// <summary>
    /// Ok accompanies every outcome except SanityFailed.
    /// </summary>
    private enum SanityReason
    {
        Ok = 0,
        TypeMismatch = 1,
        SizeMismatch = 2,
    }
}
