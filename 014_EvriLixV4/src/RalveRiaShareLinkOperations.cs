/*
 * Wraps five share-link calls (create, info lookup, protection lookup, revoke and update) as
 * deferred RalveRiaOperation objects over ralveria share-link transactions. Every public method
 * builds a progress wrapper and returns an operation whose Progress is available at once, while
 * nothing runs until the Operation delegate is invoked. When invoked, a local RunAsync passes
 * through the inherited WithTokenRefresh, starts the transaction, attaches progress, links the
 * caller's cancellation token to the transaction, awaits the result and calls EnsureSuccess before
 * any mapping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.V4;

internal class RalveRiaShareLinkOperations : RalveRiaWrapper, IRalveRiaShareLinkOperations
{
    public RalveRiaShareLinkOperations(ITokenRenewService tokenRenewService)
        : base(tokenRenewService)
    { }

    public RalveRiaOperation<ShareLinkCreationResult> Create(Guid journal,
        ShareLinkSpec spec,
        CancellationToken cancellationToken)
    {
        // The listener is created outside RunAsync, so the caller can subscribe to Progress before
        // the operation starts and still receive the transaction's reports.
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<ShareLinkCreationResult>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(RunAsync).ConfigureAwait(continueOnCapturedContext: false)
        };

        async Task<ShareLinkCreationResult> RunAsync()
        {
            ralveria.ShareLinkCreationTransaction transaction = ralveria.ShareLink.Create(
                Mapping.ToUuid(journal),
                new ralveria.ShareLinkSpec(
                    expirationDate: spec.ExpirationDate.ToUnixTimeMilliseconds(),
                    secureCode: spec.SecureCode));
            // The listener is attached before the result is awaited, so progress from the start of
            // the transaction is forwarded.
            transaction.AttachProgressListener(progressListener);
            // Disposing the registration when RunAsync exits stops a later cancellation from
            // calling Cancel on a finished transaction; a token that is already cancelled runs
            // Cancel immediately on Register.
            using var registration = cancellationToken.Register(transaction.Cancel);
            var result = await transaction.Result().ConfigureAwait(continueOnCapturedContext: false);
            // The result is checked before GetValue, so mapping only runs on a successful
            // transaction.
            result.EnsureSuccess();
            return Mapping.ToShareLinkCreationResult(result.GetValue());
        }
    }

    public RalveRiaOperation<ShareLinkInfo> GetInfo(
        Guid shareLinkId,
        CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<ShareLinkInfo>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(RunAsync).ConfigureAwait(continueOnCapturedContext: false)
        };

        async Task<ShareLinkInfo> RunAsync()
        {
            ralveria.ShareLinkInfoTransaction transaction = ralveria.ShareLink.GetInfo(Mapping.ToUuid(shareLinkId));
            transaction.AttachProgressListener(progressListener);
            using var registration = cancellationToken.Register(transaction.Cancel);
            var result = await transaction.Result().ConfigureAwait(continueOnCapturedContext: false);
            result.EnsureSuccess();
            return Mapping.ToShareLinkInfo(result.GetValue());
        }
    }

    public RalveRiaOperation<Protection>
        GetProtection(Guid shareLinkId, CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<Protection>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(RunAsync).ConfigureAwait(continueOnCapturedContext: false)
        };

        async Task<Protection> RunAsync()
        {
            // Unlike the other calls, the protection lookup also passes GetEnvironment() from the
            // base class.
            ralveria.ProtectionTransaction transaction = ralveria.ShareLink.GetProtection(Mapping.ToUuid(shareLinkId), GetEnvironment());
            transaction.AttachProgressListener(progressListener);
            using var registration = cancellationToken.Register(transaction.Cancel);
            var result = await transaction.Result().ConfigureAwait(continueOnCapturedContext: false);
            result.EnsureSuccess();
            return Mapping.ToProtection(result.GetValue());
        }
    }

    public RalveRiaOperation Revoke(
        Guid shareLinkId,
        CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(RunAsync).ConfigureAwait(continueOnCapturedContext: false)
        };

        async Task RunAsync()
        {
            // Revoke yields no value; the EnsureSuccess check is its only outcome besides
            // progress.
            ralveria.Transaction transaction = ralveria.ShareLink.Revoke(Mapping.ToUuid(shareLinkId));
            transaction.AttachProgressListener(progressListener);
            using var registration = cancellationToken.Register(transaction.Cancel);
            var result = await transaction.Result().ConfigureAwait(continueOnCapturedContext: false);
            result.EnsureSuccess();
        }
    }

    public RalveRiaOperation Update(Guid journal, ShareLinkSpec spec,
        CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(RunAsync).ConfigureAwait(continueOnCapturedContext: false)
        };

        async Task RunAsync()
        {
            // Update takes the journal id, not a share-link id, and converts the spec the same way
            // as Create.
            ralveria.Transaction transaction = ralveria.ShareLink.Update(
                Mapping.ToUuid(journal),
                new ralveria.ShareLinkSpec(
                    expirationDate: spec.ExpirationDate.ToUnixTimeMilliseconds(),
                    secureCode: spec.SecureCode));
            transaction.AttachProgressListener(progressListener);
            using var registration = cancellationToken.Register(transaction.Cancel);
            var result = await transaction.Result().ConfigureAwait(continueOnCapturedContext: false);
            result.EnsureSuccess();
        }
    }
}
