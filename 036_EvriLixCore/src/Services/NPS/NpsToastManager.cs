/*
 * Schedules a recurring feedback-survey toast around sign-up and unlock, using two stored values:
 * "nps_win_toast_timestamp" holds the Unix-millisecond time the next toast is due, and any stored
 * "nps_win_submit_timestamp" stops all further toasts. Key pair creation starts the first five-day
 * wait, and each unlock either resumes a pending wait or shows an overdue toast at once. Every
 * path that schedules or shows a toast first checks the NPS feature flag. The single pending timer
 * lives in the shared serial subscription, and unauthenticated or cleared-auth messages remove the
 * shown toast and cancel that timer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FeatureConfig.Abstractions;
using MediatR;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared;
using R3;

namespace EvriLix.Core.Services.NPS;

internal class NpsToastManager(
    EvriLix.Shared.Contracts.IExceptionHandler<NpsToastManager> exceptionHandler,
    EvriLix.Shared.Contracts.IKeyValueStorageService keyValueStorageService,
    ITimeProvidersSource timeProviderSource,
    EvriLix.Shared.Contracts.IWindowsToastNotifier toastNotifier,
    IFeatureConfig featureConfig)
    : INotificationHandler<UserKeyPairUnlockedMessage>,
        INotificationHandler<UserUnauthenticatedMessage>,
        INotificationHandler<UserKeyPairCreatedMessage>,
        INotificationHandler<ClearAuthStateMessage>,
        IDisposable
{
    public Task Handle(UserKeyPairCreatedMessage notification,
        CancellationToken cancellationToken)
    {
        // The returned task is not awaited, so the handler returns at once while the flag check,
        // timer and storage write continue; their exceptions are caught and logged inside.
        HandleOnKeyPairCreation(cancellationToken);
        return Task.CompletedTask;
    }

    public Task Handle(UserKeyPairUnlockedMessage notification, CancellationToken cancellationToken)
    {
        // This is also fire-and-forget, and errors are logged inside HandleOnKeyPairUnlock.
        HandleOnKeyPairUnlock(cancellationToken);
        return Task.CompletedTask;
    }

    /// <summary>
    /// This is the delay between sign-up, or the last shown toast, and the next attempt.
    /// </summary>
    private readonly TimeSpan _toastExpirationTime = TimeSpan.FromDays(5);
    /// <summary>
    /// Holds the one pending timer; assigning a new Disposable disposes the previous one, so
    /// rescheduling never leaves two timers running.
    /// </summary>
    private readonly SerialDisposable _subscription = new();

    private async Task HandleOnKeyPairCreation(CancellationToken cancellationToken)
    {
        try
        {
            if (!await featureConfig.GetNpsEnabledFlag(cancellationToken))
            {
                return;
            }

            // For example, a key pair created at time T stores T + 5 days, and later unlocks
            // compare that value against the clock.
            var expirationTimestamp = timeProviderSource.Default.GetUtcNow().Add(_toastExpirationTime);

            _subscription.Disposable = Observable.Timer(expirationTimestamp, timeProviderSource.Default)
                .SelectAwait(async (_, ct) => await CheckNpsToast(ct))
                .SubscribeHandled(exceptionHandler);

            string expirationTimestampString = expirationTimestamp.ToUnixTimeMilliseconds().ToString();
            // Written with CancellationToken.None so the caller's token cannot abandon the write
            // after the timer has already been set.
            await keyValueStorageService.SetValue("nps_win_toast_timestamp", expirationTimestampString, CancellationToken.None);
        }
        catch (System.Exception e)
        {
            exceptionHandler.HandleAsWarning(e, "Showing NPS toast after registration failed.");
        }
    }

    private async Task HandleOnKeyPairUnlock(CancellationToken cancellationToken)
    {
        try
        {
            if (!await featureConfig.GetNpsEnabledFlag(cancellationToken))
            {
                return;
            }

            var submitTimestamp = await keyValueStorageService.GetValue<long?>(
                "nps_win_submit_timestamp", cancellationToken);
            // Any stored submit time ends the flow, and nothing is scheduled or shown.
            if (submitTimestamp != null)
            {
                return;
            }

            var expirationTimestampValue =
                await keyValueStorageService.GetValue<long?>(
                    "nps_win_toast_timestamp",
                    cancellationToken);
            if (expirationTimestampValue != null)
            {
                var expirationTimestamp = DateTimeOffset.FromUnixTimeMilliseconds(expirationTimestampValue.Value);
                // Example: a toast due at T + 5 days and an unlock at T + 2 days re-arms the timer
                // for T + 5. An unlock at T + 6 days falls through and shows the toast now.
                if (expirationTimestamp > timeProviderSource.Default.GetUtcNow())
                {
                    _subscription.Disposable = Observable.Timer(expirationTimestamp, timeProviderSource.Default)
                        .SelectAwait(async (_, ct) => await CheckNpsToast(ct))
                        .SubscribeHandled(exceptionHandler);
                    return;
                }
            }

            // Reached when no due time is stored or it has passed; the argument tells ShowNpsToast
            // whether an existing record must be updated or a new one created.
            await ShowNpsToast(expirationTimestampValue != null);
        }
        catch (System.Exception e)
        {
            exceptionHandler.HandleAsWarning(e, "Showing NPS toast after unlocking failed.");
        }
    }

    private async ValueTask CheckNpsToast(CancellationToken ct)
    {
        // The flag and submit time are re-read when the timer fires, since either may have changed
        // during the wait.
        if (!await featureConfig.GetNpsEnabledFlag(ct))
        {
            return;
        }

        var submitTimestamp = await keyValueStorageService.GetValue<long?>(
            "nps_win_submit_timestamp", ct);
        if (submitTimestamp != null)
        {
            return;
        }

        await ShowNpsToast(true);
    }

    /// <summary>
    /// Shows the toast and chains the next attempt five days out, so the toast keeps recurring
    /// until a submit time is stored or the flag is off.
    /// </summary>
    private async Task ShowNpsToast(bool updateToastValue)
    {
        toastNotifier.ShowNpsToast();

        var expirationTimestamp = timeProviderSource.Default.GetUtcNow().Add(_toastExpirationTime);

        _subscription.Disposable = Observable.Timer(expirationTimestamp, timeProviderSource.Default)
            .SelectAwait(async (_, ct) => await CheckNpsToast(ct))
            .SubscribeHandled(exceptionHandler);

        string expirationTimestampString = expirationTimestamp.ToUnixTimeMilliseconds().ToString();

        if (updateToastValue)
        {
            await keyValueStorageService.UpdateValue(
                "nps_win_toast_timestamp", expirationTimestampString, CancellationToken.None);
        }
        else
        {
            await keyValueStorageService.SetValue(
                "nps_win_toast_timestamp", expirationTimestampString, CancellationToken.None);
        }
    }

    public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        ClearNpsToast();

        return Task.CompletedTask;
    }

    public Task Handle(ClearAuthStateMessage notification, CancellationToken cancellationToken)
    {
        ClearNpsToast();

        return Task.CompletedTask;
    }

    private void ClearNpsToast()
    {
        try
        {
            // The tag matches the one WindowsToastNotifier.ShowNpsToast sets, so only the survey
            // toast is removed.
            Microsoft.Toolkit.Uwp.Notifications.ToastNotificationManagerCompat.History.Remove("evrilix_feedback_tag");
        }
        catch (System.Exception e)
        {
            exceptionHandler.HandleAsWarning(e, "Failed to remove nps toast from history");
        }

        // Cancels any pending timer.
        _subscription?.Dispose();
    }

    public void Dispose()
    {
        _subscription?.Dispose();
    }
}
