/*
 * Wraps the ralveria client's linkshare calls (create, read info, read protection, revoke, update)
 * as deferred operations with progress reporting. Each method builds a progress wrapper at once
 * and returns an operation whose Operation delegate starts no work until it is invoked. When run,
 * the delegate goes through the inherited WithTokenRefresh. Inside it, the delegate starts a
 * ralveria transaction, sends its progress to the wrapper, ties the caller's cancellation token to
 * the transaction, awaits the result, checks success and maps any value back to the shared V4
 * types.
 */
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.V4.Extensions;

namespace EvriLix.V4;

#pragma warning disable MA0048
internal class RalveRiaLinkshareOperations(ITokenRenewService tokenRenewService) : RalveRiaWrapper(tokenRenewService), IRalveRiaLinkshareOperations
{
    public RalveRiaOperation<LinkshareCreationResult> Create(Guid journal, LinkshareSpec spec, CancellationToken cancellationToken)
    {
        // The listener is created outside the delegate, so the Progress handed to the caller is
        // the same object that the transaction reports into. Each call of Create gets its own
        // listener.
        var progressListener = new RalveRiaProgressWrapper();

        return new RalveRiaOperation<LinkshareCreationResult>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                // The expiration is sent as Unix milliseconds, so an instant one second after the
                // epoch becomes 1000. The secure code is passed through unchanged.
                var transaction = ralveria.Linkshare.Create(Mapping.ToUuid(journal), new ralveria.LinkshareSpec(spec.ExpirationDate.ToUnixTimeMilliseconds(), spec.SecureCode));
                transaction.AttachProgressListener(progressListener);

                // The registration is disposed when the delegate body exits. Cancelling the token
                // while the result is awaited calls transaction.Cancel, but cancelling it
                // afterwards no longer reaches the transaction.
                using var _ = cancellationToken.Register(transaction.Cancel);

                var ralveriaResult = await transaction.Result().ConfigureAwait(false);
                // GetValue is read only after EnsureSuccess returns, so the mapping below never
                // sees an unsuccessful result.
                ralveriaResult.EnsureSuccess();
                return EvriLix.V4.Mapping.ToLinkshareCreationResult(ralveriaResult.GetValue());
            }).ConfigureAwait(false)
        };
    }

    public RalveRiaOperation<LinkshareInfo> GetInfo(Guid linkshareId, CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();

        return new RalveRiaOperation<LinkshareInfo>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                var transaction = ralveria.Linkshare.GetInfo(Mapping.ToUuid(linkshareId));
                transaction.AttachProgressListener(progressListener);

                using var _ = cancellationToken.Register(transaction.Cancel);

                var ralveriaResult = await transaction.Result().ConfigureAwait(false);
                ralveriaResult.EnsureSuccess();
                return EvriLix.V4.Mapping.ToLinkshareInfo(ralveriaResult.GetValue());
            }).ConfigureAwait(false)
        };
    }

    public RalveRiaOperation<Shared.Data.Enums.V4.LinkshareProtection> GetProtection(Guid linkshareId, CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();

        return new RalveRiaOperation<Shared.Data.Enums.V4.LinkshareProtection>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                // Unlike the other linkshare calls, the protection lookup also passes the
                // environment obtained from GetEnvironment.
                var transaction = ralveria.Linkshare.GetProtection(Mapping.ToUuid(linkshareId), GetEnvironment());
                transaction.AttachProgressListener(progressListener);

                using var _ = cancellationToken.Register(transaction.Cancel);

                var ralveriaResult = await transaction.Result().ConfigureAwait(false);
                ralveriaResult.EnsureSuccess();
                return EvriLix.V4.Mapping.ToLinkshareProtection(ralveriaResult.GetValue());
            }).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// Revoke returns the non-generic operation. Nothing is mapped, and the operation completes
    /// once EnsureSuccess returns.
    /// </summary>
    public RalveRiaOperation Revoke(Guid linkshareId, CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();

        return new RalveRiaOperation
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                var transaction = ralveria.Linkshare.Revoke(Mapping.ToUuid(linkshareId));
                transaction.AttachProgressListener(progressListener);

                using var _ = cancellationToken.Register(transaction.Cancel);

                var ralveriaResult = await transaction.Result().ConfigureAwait(false);
                ralveriaResult.EnsureSuccess();
            }).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// The journal id and spec are converted exactly as in Create. The call differs only in using
    /// Linkshare.Update and returning no value.
    /// </summary>
    public RalveRiaOperation Update(Guid journal, LinkshareSpec spec, CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();

        return new RalveRiaOperation
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                var transaction = ralveria.Linkshare.Update(Mapping.ToUuid(journal), new ralveria.LinkshareSpec(spec.ExpirationDate.ToUnixTimeMilliseconds(), spec.SecureCode));
                transaction.AttachProgressListener(progressListener);

                using var _ = cancellationToken.Register(transaction.Cancel);

                var ralveriaResult = await transaction.Result().ConfigureAwait(false);
                // With no value to map, the success check is the last step before the delegate
                // completes.
                ralveriaResult.EnsureSuccess();
            }).ConfigureAwait(false)
        };
    }
}
#pragma warning restore MA0048
