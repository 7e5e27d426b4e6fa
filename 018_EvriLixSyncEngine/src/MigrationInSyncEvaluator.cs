/*
 * Decides whether a migrated item may be marked in sync. For hydrated files it first compares the
 * local content hash with the one ralveria stores, and a mismatch or failed comparison ends in
 * false. It then builds a migration snapshot from the handle, file id and V4 identity, and has the
 * Classifier turn it into a Transition. Only a transition with no effects passes: either Synced
 * with no continuations, or TakeTarget whose continuations are all directory scans. Any exception
 * leaves the item NotInSync, so every doubtful case returns false.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal class MigrationInSyncEvaluator : IMigrationInSyncEvaluator
{
    private readonly SnapshotBuilder _snapshotBuilder;
    private readonly IRalveRiaJournalNodeOperations _ralveRia;
    private readonly IFileOperationWrapper _fileOps;
    private readonly ILogger<MigrationInSyncEvaluator> _logger;

    public MigrationInSyncEvaluator(SnapshotBuilder snapshotBuilder, IRalveRiaJournalNodeOperations ralveRia, IFileOperationWrapper fileOps,
                                    ILogger<MigrationInSyncEvaluator> logger)
    {
        _snapshotBuilder = snapshotBuilder;
        _ralveRia = ralveRia;
        _fileOps = fileOps;
        _logger = logger;
    }

    public async Task<bool> ShouldSetInSync(MigrationItemContext ctx, SafeHandle handle, CancellationToken ct)
    {
        try
        {
            // Content check. Directories have no content.
            if (!ctx.IsDehydrated && !ctx.Entry.Attributes.HasFlag(FileAttributesEx.Directory))
            {
                // Dehydrated entries and directories skip this step and are judged by
                // classification alone.
                if (!await ContentHashMatches(ctx, handle, ct).ConfigureAwait(false))
                {
                    return false;
                }
            }

            FileIdentityV4 identity = ctx.V4Node.ToIdentity();

            ReconcileFacts facts = ReconcileFacts.From(
                await _snapshotBuilder.BuildForMigrationAsync(handle, ctx.FileId, identity, ct).ConfigureAwait(false), null);

            Transition transition = await Classifier.Classify(facts).ConfigureAwait(false);

            if (IsSafeToMarkInSync(transition))
            {
                return true;
            }

            _logger.LogDebug("Leaving `{FileId}` NotInSync — terminal: {Terminal} {Reason}",
                ctx.FileId, transition.Terminal, transition.Reason);
            return false;
        }
        catch (Exception ex)
        {
            // This catch covers snapshot building and classification; a hash failure is already
            // caught inside ContentHashMatches and returns false.
            _logger.LogWarning(ex, "Snapshot/decision failed for `{FileId}`, leaving NotInSync", ctx.FileId);
            return false;
        }
    }

    private async Task<bool> ContentHashMatches(MigrationItemContext ctx, SafeHandle handle, CancellationToken ct)
    {
        try
        {
            // The local bytes are labelled SHA-256 whatever the call actually returned, so a match
            // depends on ralveria storing the same hash type.
            byte[] hashFromDisk = await _fileOps.GetHashAsync(handle, ct).ConfigureAwait(false);

            ContentHash localHash = new ContentHash { HashType = HashType.Sha256, Value = hashFromDisk };
            ContentHash? nlHash = await _ralveRia.GetContentHash(ctx.V4Node).ConfigureAwait(false);

            // If ralveria has no hash, the answer is no match rather than a pass.
            return nlHash != null && localHash.Equals(nlHash);
        }
        catch (Exception ex)
        {
            // A failed hash read or ralveria lookup gives false, so one unreadable file is left
            // NotInSync without failing the caller.
            _logger.LogInformation(ex, "Failed to compare content hashes for {FileId}, leaving NotInSync", ctx.FileId);
            return false;
        }
    }

    private static bool IsSafeToMarkInSync(Transition transition)
    {
        // Pending effects mean the classifier still wants to change something, so the item cannot
        // be in sync whatever the terminal is.
        if (transition.Effects.Count > 0)
        {
            return false;
        }

        if (transition.Terminal == Terminal.Synced && transition.Continuations.Count == 0)
        {
            return true;
        }

        if (transition.Terminal == Terminal.TakeTarget)
        {
            // All returns true on an empty collection, so TakeTarget with zero continuations also
            // passes; one DirectoryScanInput plus any other continuation fails.
            if (transition.Continuations.All(op => op is DirectoryScanInput))
            {
                return true;
            }
        }

        // Every other terminal ends here, and so does Synced with at least one continuation.
        return false;
    }
}
