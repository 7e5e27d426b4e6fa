/*
 * Forwards events from the core library to the app's receiver, turning core Uuid values into Guid
 * and core errors into RalveRiaException along the way. Most event methods wrap the forward in
 * try/catch and hand any exception to the exception handler as an error, so a failing receiver
 * does not throw back into the caller. CacheUpdateStarted wraps the transaction's progress in a
 * shared observable. MaintenanceStarted logs the start of maintenance and returns at once; a
 * detached task logs how it ended.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ralveria;
using R3;

// ReSharper disable once CheckNamespace
namespace EvriLix.V4;

internal class EventReceiverAdapter(
    IRalveRiaEventReceiver eventReceiver,
    ILogger<EventReceiverAdapter> logger,
    IExceptionHandler<EventReceiverAdapter> exceptionHandler) : EventReceiver
{
    private readonly IRalveRiaEventReceiver _eventReceiver = eventReceiver;
    private readonly ILogger<EventReceiverAdapter> _logger = logger;
    private readonly IExceptionHandler<EventReceiverAdapter> _exceptionHandler = exceptionHandler;

    public override void NodesUpdated(ralveria.Uuid journalId)
    {
        try
        {
            _eventReceiver.NodesUpdated(journalId.ToGuid());
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e);
        }
    }

    public override void AccessUpdated(ralveria.Uuid journalId)
    {
        try
        {
            _eventReceiver.AccessUpdated(journalId.ToGuid());
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e);
        }
    }

    public override void InvitationsUpdated()
    {
        try
        {
            _eventReceiver.InvitationsUpdated();
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e);
        }
    }

    public override void CacheUpdateStarted(ralveria.Uuid journalId, long entriesCount, Transaction transaction)
    {
        try
        {
            // The observable is lazy: SubscribeAsync runs only when someone subscribes.
            // Publish().RefCount() shares a single transaction subscription among all subscribers.
            // Failed results go through OnErrorResume, so the stream keeps running after an error.
            // This try/catch covers only building and forwarding the event, not errors raised
            // later inside the observable.
            var progress = Observable.Create<double>(async (observer, ct) =>
            {
                await using var d = await transaction.SubscribeAsync(r =>
                {
                    if (r.IsSuccessful)
                    {
                        observer.OnNext(r.GetValue());
                    }
                    else
                    {
                        observer.OnErrorResume(r.GetError().ToRalveRiaException());
                    }
                });
                // Waiting on the token keeps the transaction subscription alive until the last
                // subscriber leaves; then the token is cancelled and d is disposed.
                await ct.WaitForCancellationAsync().ConfigureAwait(false);
            }).Publish().RefCount();

            _eventReceiver.CacheUpdateStarted(new CacheUpdateEvent(journalId.ToGuid(), entriesCount, progress));
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e);
        }
    }

    public override void BackgroundError(Error error)
    {
        try
        {
            _eventReceiver.BackgroundError(error.ToRalveRiaException());
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e);
        }
    }

    public override void Unauthorized()
    {
        try
        {
            _eventReceiver.Unauthorized();
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e);
        }
    }

    public override void MaintenanceStarted(Task promise)
    {
        _logger.LogInformation("ralveria started local state maintenance");

        // Break dependency
        _ = LogMaintenanceEnd(promise);
    }

    /// <summary>
    /// The stopwatch starts when MaintenanceStarted is called, so the logged time covers the whole
    /// maintenance. Every exception is caught here because nothing awaits this task.
    /// </summary>
    private async Task LogMaintenanceEnd(Task promise)
    {
        var stopwatch = Stopwatch.StartNew();

        try
        {
            await promise.ConfigureAwait(false);

            _logger.LogInformation("ralveria finished local state maintenance in {Elapsed}", stopwatch.Elapsed);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e, $"ralveria local state maintenance failed after {stopwatch.Elapsed}");
        }
    }
}
