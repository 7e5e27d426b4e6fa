/*
 * Decides whether a file may be dehydrated by asking the journal how the file's node traces. The
 * single CanDehydrate method serves both IDehydrationGuard contracts the class implements.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.CloudFilter.Services;

public class RalveRiaDehydrationGuard : IDehydrationGuard, EvriLix.Shared.Contracts.IDehydrationGuard
{
    private readonly IRalveRiaJournalNodeOperations _journalNodeOperations;
    private readonly ILogger<RalveRiaDehydrationGuard> _logger;

    public RalveRiaDehydrationGuard(
        IRalveRiaJournalNodeOperations journalNodeOperations,
        ILogger<RalveRiaDehydrationGuard> logger
    )
    {
        _journalNodeOperations = journalNodeOperations;
        _logger = logger;
    }

    /// <summary>
    /// Returns true for every trace resolution except NotInSync. The trace cannot be cancelled. Any
    /// exception is logged as a warning and turns into false, so a failed lookup blocks dehydration
    /// rather than allowing it.
    /// </summary>
    public async Task<bool> CanDehydrate(Guid fileId, Guid journalId)
    {
        try
        {
            var traceNodeResult = await (_journalNodeOperations.TraceNodeRaw(
                journalId,
                fileId,
                CancellationToken.None
            )).Operation();

            return TraceResolution.NotInSync != traceNodeResult.Resolution;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not dehydrate file `{FileId}` from journal `{JournalId}` due to error", fileId, journalId);
            return false;
        }
    }
}
