/*
 * Wraps the inherited Session handle behind the shared contract interfaces, turning `SecureValue`
 * secrets and settings into the native buffers and ids it takes, and its results into shared data
 * models. Most calls hand their work to the inherited WithTokenRefresh. Long-running calls start a
 * transaction, tie the caller's token to its Cancel, then await its result, checking each result
 * with EnsureSuccess before use. Secret copies are scoped to each call and disposed when its
 * lambda exits. Starting remote observation runs apart from these calls, on a timer that retries
 * until the first success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ralveria;
using Melranex.SecureData;
using R3;
using ShareLinkUnlockResult = EvriLix.Shared.Data.ShareLinkUnlockResult;
using UnlockResult = EvriLix.Shared.Data.UnlockResult;

namespace EvriLix.V4;

internal class RalveRiaSessionManager : RalveRiaWrapper, IRalveRiaSessionManager, EvriLix.Shared.Contracts.V4.IRalveRiaSessionManager
{
    /// <summary>
    /// Gates warning logs: attempt 1 is logged, then only multiples of this value, so attempts 1,
    /// 10, 20 and 30 are logged while 2 to 9 and 11 to 19 are not.
    /// </summary>
    private const int LogEveryNthFailedAttempt = 10;

    // The first observation attempt starts immediately; later ones are spaced out by this delay.
    private static readonly TimeSpan StartObservingRetryDelay = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Given to Session.Subscribe as the receiver and kept so later subscriptions reuse the same
    /// adapter.
    /// </summary>
    private readonly EventReceiverAdapter _eventReceiverAdapter;
    private readonly ILogger<RalveRiaSessionManager> _logger;

    public RalveRiaSessionManager(
        ITokenRenewService tokenRenewService,
        EventReceiverAdapter eventReceiverAdapter,
        ILogger<RalveRiaSessionManager> logger) : base(tokenRenewService)
    {
        _eventReceiverAdapter = eventReceiverAdapter;
        _logger = logger;
    }

    public Task<UnlockResult> UnlockWithDeviceSecret(
        SecureValue deviceSecret,
        UnlockSettings settings,
        CancellationToken cancellationToken = default)
    {
        return WithTokenRefresh(
            async () =>
            {
                // The copy lives until the lambda ends, so its buffer stays valid across both
                // awaits below.
                using var deviceSecretCopy = deviceSecret.GetSecureByteArray();
                // Unlocking has two stages: this await yields a result wrapping a transaction, and
                // the transaction's own result is awaited further down, so both results are
                // checked.
                var unlockTransactionResult = await Session.Unlock(
                    deviceSecretCopy.Buffer,
                    new UserSettings(settings.IdentityId.ToUuid(), settings.CachePath, GetEnvironment()))
                    .ConfigureAwait(false);
                unlockTransactionResult.EnsureSuccess();
                var unlockTransaction = unlockTransactionResult.GetValue();

                // Registered only once the transaction exists. A token already cancelled runs
                // Cancel at once. Disposing the registration at scope end keeps a later cancel
                // from reaching a finished transaction.
                await using var _ = cancellationToken.Register(unlockTransaction.Cancel).ConfigureAwait(false);
                var result = await unlockTransaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();

                return result.GetValue().ToUnlockResult();
            });
    }

    public Task<SecureValue> RegisterDevice(
        SecureValue privateKey,
        DeviceRegistrationSettings settings,
        CancellationToken cancellationToken = default)
    {
        return WithTokenRefresh(
            async () =>
            {
                using var privateKeyCopy = privateKey.GetSecureByteArray();
                // Unlike Unlock, this returns the transaction directly, with no first stage to
                // await or check.
                var registerTransaction = Session.RegisterDevice(
                    privateKeyCopy.Buffer,
                    new UserSettings(
                        settings.IdentityId.ToUuid(),
                        settings.CachePath,
                        GetEnvironment()));

                await using var _ = cancellationToken.Register(registerTransaction.Cancel).ConfigureAwait(false);

                var result = await registerTransaction.Result()
                    .ConfigureAwait(false);
                result.EnsureSuccess();

                return SecureValue.CreateAndDisposeSource(result.GetValue().DeviceKey);
            });
    }

    /// <summary>
    /// Runs synchronously and without WithTokenRefresh. The secret copy is disposed as soon as the
    /// id is read.
    /// </summary>
    public Guid DeriveDeviceId(SecureValue deviceSecret, CancellationToken ct)
    {
        using SecureByteArray secureArray = deviceSecret.GetSecureByteArray();
        Result<Uuid> result = Session.DeriveDeviceId(secureArray.Buffer);
        result.EnsureSuccess();

        return result.GetValue().ToGuid();
    }

    public Task Close()
    {
        return WithTokenRefresh(async () =>
        {
            var closeResult = await Session.Close().ConfigureAwait(false);
            closeResult.EnsureSuccess();
            return closeResult;
        });
    }

    public Task SubscribeToEventReceiver()
    {
        // Synchronous lambda: Subscribe returns its result without a transaction, so no
        // cancellation is involved.
        return WithTokenRefresh(() =>
        {
            var result = Session.Subscribe(_eventReceiverAdapter);
            result.EnsureSuccess();

            return result;
        });
    }

    public Task UnsubscribeFromEventReceiver()
    {
        return WithTokenRefresh(() =>
        {
            var result = Session.Unsubscribe();
            result.EnsureSuccess();

            return result;
        });
    }

    public void StartObservingRemote()
    {
        // Captured by the closure and shared across timer ticks. Because ticks that land during a
        // running attempt are dropped, increments never overlap.
        int attempt = 0;
        // The returned subscription is not kept, so this loop stops only when an attempt returns
        // true. The method itself returns before any attempt finishes.
        RetryUntilFirstSuccess(async ct =>
        {
            attempt++;
            try
            {
                var observeTransaction = Session.StartObservingRemote();
                // This token comes from SelectAwait and is cancelled when the retry subscription
                // is disposed.
                await using var _ = ct.Register(observeTransaction.Cancel).ConfigureAwait(false);

                var result = await observeTransaction.Result().ConfigureAwait(false);

                if (result.IsSuccessful)
                {
                    _logger.LogInformation("Remote observation started (attempt {Attempt})", attempt);
                    return true;
                }

                // An unsuccessful result carries no exception, so the failure is logged with a
                // null error.
                ReportStartObservingFailed(attempt, error: null);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                // The filter lets exceptions thrown after cancellation escape. Any other exception
                // is logged, and the tick yields false so the next tick retries.
                ReportStartObservingFailed(attempt, ex);
            }

            return false;
        }, StartObservingRetryDelay, TimeProvider.System);
    }

    /// <summary>
    /// Throttles warnings with LogEveryNthFailedAttempt. The message names StartObservingRetryDelay
    /// as the retry spacing.
    /// </summary>
    private void ReportStartObservingFailed(int attempt, Exception? error)
    {
        // Log the first failure, then once per LogEveryNthFailedAttempt — enough to see the hole without spamming.
        if (attempt == 1 || attempt % LogEveryNthFailedAttempt == 0)
        {
            _logger.LogWarning(error,
                "Remote observation start failed (attempt {Attempt}); remote changes reach this client only through the periodic scan until it succeeds. Retrying every {Delay}",
                attempt, StartObservingRetryDelay);
        }
    }

    /// <summary>
    /// Runs <paramref name="attempt"/> once per <paramref name="delay"/> until it reports success,
    /// disposing the timer at that point; the returned subscription also stops it on dispose.
    /// </summary>
    /// <returns>Stops the retry on dispose; disposing is safe before the first success.</returns>
    internal static IDisposable RetryUntilFirstSuccess(
        Func<CancellationToken, Task<bool>> attempt,
        TimeSpan delay,
        TimeProvider timeProvider)
    {
        // Ticks at 0, delay, 2×delay and so on. With Drop, a tick that arrives while an attempt is
        // running is discarded: for example, an attempt that starts at 0 s and fails at 70 s skips
        // the 60 s tick and retries at 120 s. Where keeps only successes, and Take(1) completes on
        // the first one, which disposes the timer. Subscribe takes no handlers, so errors are not
        // observed here.
        return Observable.Timer(TimeSpan.Zero, delay, timeProvider)
            .SelectAwait(async (_, ct) => await attempt(ct).ConfigureAwait(false), AwaitOperation.Drop)
            .Where(succeeded => succeeded)
            .Take(1)
            .Subscribe();
    }

    public Task StopObservingRemote()
    {
        return WithTokenRefresh(async () =>
        {
            // A one-stage call: the awaited result is checked directly, with no transaction or
            // cancellation hookup.
            var result = await Session.StopObservingRemote().ConfigureAwait(false);
            result.EnsureSuccess();

            return result;
        });
    }

    public Task<UserQuota> GetQuota(CancellationToken cancellationToken = default)
    {
        return WithTokenRefresh(
            async () =>
            {
                var quotaTransaction = Session.GetQuota();
                // Cancelling the token calls the quota transaction's Cancel while its result is
                // awaited.
                await using var _ = cancellationToken.Register(quotaTransaction.Cancel).ConfigureAwait(false);
                var quota = await quotaTransaction.Result().ConfigureAwait(false);
                quota.EnsureSuccess();

                return quota.GetValue().ToUserQuota();
            });
    }

    public Task NotifyNetworkChanged(bool isOnline)
    {
        return WithTokenRefresh(
            () =>
            {
                // Maps the flag to the two connectivity states: true goes to Online and false to
                // Offline.
                var result = Session.NotifyNetworkChanged(isOnline
                    ? ConnectivityState.Online
                    : ConnectivityState.Offline);
                result.EnsureSuccess();

                return result;
            });
    }

    public Task<ShareLinkUnlockResult> UnlockShareLink(
        Guid shareLinkId,
        SecureValue linkSecret,
        SecureValue secureCode,
        CancellationToken cancellationToken = default)
    {
        return WithTokenRefresh(
            async () =>
            {
                using var linkSecretCopy = linkSecret.GetSecureByteArray();
                using var secureCodeCopy = secureCode.GetSecureByteArray();
                // Both secret buffers stay valid until the lambda ends, covering both stages of
                // the unlock.
                var shareLinkSettings = new ShareLinkSettings(
                    shareLinkId.ToUuid(),
                    linkSecretCopy.Buffer,
                    secureCodeCopy.Buffer,
                    GetEnvironment());

                // Same two-stage pattern as UnlockWithDeviceSecret: check the outer result, then
                // await and check the transaction's own result.
                var unlockTransactionResult = await Session.UnlockShareLink(shareLinkSettings)
                    .ConfigureAwait(false);
                unlockTransactionResult.EnsureSuccess();
                var unlockTransaction = unlockTransactionResult.GetValue();

                await using var _ = cancellationToken.Register(unlockTransaction.Cancel).ConfigureAwait(false);
                var result = await unlockTransaction.Result()
                    .ConfigureAwait(false);
                result.EnsureSuccess();

                return result.GetValue().ToShareLinkUnlockResult();
            });
    }

    async Task<EvriLix.Shared.Data.Models.V4.LinkshareUnlockResult> EvriLix.Shared.Contracts.V4.IRalveRiaSessionManager.UnlockLinkshare(
        Guid linkshareId,
        SecureValue linkSecret,
        SecureValue secureCode,
        CancellationToken cancellationToken)
    {
        // The V4 explicit implementation reuses UnlockShareLink, passing linkshareId as the share
        // link id, and copies only JournalId into the V4 model.
        var result = await UnlockShareLink(linkshareId, linkSecret, secureCode, cancellationToken).ConfigureAwait(false);
        return new EvriLix.Shared.Data.Models.V4.LinkshareUnlockResult { JournalId = result.JournalId };
    }
}
