/*
 * Decides whether an item being migrated may be marked in sync, and returns true only when the
 * engine's own decision logic would leave it alone. A hydrated file must first have a local Sha1
 * hash equal to the content hash ralveria holds; dehydrated items and directories skip that check.
 * The item's identity and handle then go to SnapshotBuilder, the snapshot goes through
 * DecisionFunction.Decide, and IsSafeToMarkInSync judges the result. Any failure on the way,
 * including a thrown exception, yields false, so the item stays NotInSync.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using EvriLix.Shared.Contracts.Migration;
using MigrationItemContext = EvriLix.Shared.Contracts.MigrationItemContext;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.SyncEngine.Core.Decision;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.Snapshot;
using EvriLix.SyncEngine.Operations;
using Microsoft.Extensions.Logging;

namespace EvriLix.SyncEngine.Migration;

internal class MigrationInSyncEvaluator(
    SnapshotBuilder snapshotBuilder,
    IRalveRiaJournalNodeOperations ralveRia,
    IFileOperationWrapper fileOps,
    ILogger<MigrationInSyncEvaluator> logger)
    : IMigrationInSyncEvaluator, EvriLix.Shared.Contracts.IMigrationInSyncEvaluator
{
    /// <summary>
    /// Returns true only when the hash check passes, where it applies, and the decision is judged
    /// safe. The handle is passed on to hashing and to snapshot building and is not disposed here.
    /// </summary>
    public async Task<bool> ShouldSetInSync(
        MigrationItemContext ctx, SafeHandle handle,
        System.Threading.CancellationToken ct)
    {
        try
        {
            // Only a hydrated file has local content to hash; a dehydrated placeholder and a
            // directory have none. Because && short-circuits, ContentHashMatches runs only when
            // both earlier tests pass.
            if (!ctx.IsDehydrated && !ctx.Entry.Attributes.HasFlag(FileAttributesEx.Directory)
                && !await ContentHashMatches(ctx, handle, ct).ConfigureAwait(false))
            {
                return false;
            }

            var identity = ctx.V4Node.ToIdentity();
            var snapshot = await snapshotBuilder
                .BuildForMigrationAsync(handle, ctx.FileId, identity, ct)
                .ConfigureAwait(false);
            var decision = await DecisionFunction.Decide(snapshot)
                .ConfigureAwait(false);
            if (IsSafeToMarkInSync(decision))
            {
                return true;
            }
            logger.LogDebug(
                "Leaving `{FileId}` NotInSync — decision: {Outcome} {Reason}",
                ctx.FileId, decision.Outcome, decision.Reason);
            return false;
        }
        catch (Exception e)
        {
            // Exceptions from snapshot building or from the decision are logged and swallowed, so
            // callers only ever get a bool.
            logger.LogWarning(e,
                "Snapshot/decision failed for `{FileId}`, leaving NotInSync",
                ctx.FileId);
            return false;
        }
    }
    /// <summary>
    /// Compares the file's local hash with ralveria's content hash. A failure to read or look up
    /// either one is logged at Information level and counts as a mismatch.
    /// </summary>
    private async Task<bool> ContentHashMatches(
        MigrationItemContext ctx, SafeHandle handle,
        System.Threading.CancellationToken ct)
    {
        try
        {
            var localHashBytes = await fileOps.GetHashAsync(handle, ct).ConfigureAwait(false);
            // The local hash is labelled Sha1, the algorithm the file wrapper hashes with, so the
            // match holds only if ralveria also returns a Sha1 hash.
            var localHash = new ContentHash
            {
                HashType = HashType.Sha1,
                Value = localHashBytes,
            };
            var coreHash = await ralveRia.GetContentHash(ctx.V4Node).ConfigureAwait(false);
            // A missing ralveria hash counts as a mismatch.
            return coreHash is not null && localHash.Equals(coreHash);
        }
        catch (Exception e)
        {
            logger.LogInformation(e,
                "Failed to compare content hashes for {FileId}, leaving NotInSync",
                ctx.FileId);
            return false;
        }
    }

    /// <summary>
    /// Safe means the decision needs no inline work and schedules nothing beyond directory scans.
    /// NoOp with zero dispatched operations passes. Success passes when every dispatched operation
    /// is a DirectoryScanInput, or when there are none, since All is true on an empty list. NoOp
    /// with any dispatched operation fails, and so does any other outcome.
    /// </summary>
    private static bool IsSafeToMarkInSync(DecisionResult decision)
    {
        // Any inline action means the decision wants to change something right away, so the item
        // is not in sync whatever the outcome.
        if (decision.InlineActions.Count != 0)
        {
            return false;
        }
        if (decision.Outcome == DecisionOutcome.NoOp
            && decision.DispatchedOperations.Count == 0)
        {
            return true;
        }
        if (decision.Outcome == DecisionOutcome.Success
            && decision.DispatchedOperations.All(op => op is DirectoryScanInput))
        {
            return true;
        }
        return false;
    }
}
