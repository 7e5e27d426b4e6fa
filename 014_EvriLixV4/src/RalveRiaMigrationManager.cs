/*
 * Exposes the ralveria migration engine to EvriLix for reading migration state, skipping
 * migration, running it with progress, and finding where an item ended up afterwards. The state,
 * skip and run calls start an engine transaction whose Cancel is tied to the caller's token. Every
 * call checks its result with EnsureSuccess, so engine failures surface as exceptions. Engine
 * values are converted through Mapping before they are returned.
 */
using System;
using R3;
using EvriLix.V4;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;
using System.Threading;
using System.Threading.Tasks;
using ralveria;

using RalveRiaNode = ralveria.Node;
using EvriLixNode = EvriLix.Shared.Data.Node;
using MigrationState = EvriLix.Shared.Data.MigrationState;

namespace EvriLix.V4
{
    /// <summary>
    /// Wraps the ralveria migration calls; every call except Run's progress setup goes through
    /// WithTokenRefresh, so the engine work runs inside that wrapper.
    /// </summary>
    internal class RalveRiaMigrationManager : RalveRiaWrapper, IRalveRiaMigrationManager
    {
        /// <summary>
        /// Passed to Mapping.ToNode so that nodes returned by FindMigratedNode are built with this
        /// journal context.
        /// </summary>
        private readonly IRalveRiaJournalInfo _journalInfo;

        public RalveRiaMigrationManager(ITokenRenewService tokenRenewService, IRalveRiaJournalInfo journalInfo)
            : base(tokenRenewService)
        {
            _journalInfo = journalInfo;
        }

        public Task<MigrationState> GetMigrationState(UnlockSettings settings, CancellationToken ct)
        {
            return WithTokenRefresh(async () =>
            {
                var userSettings = new UserSettings(Mapping.ToUuid(settings.IdentityId), settings.CachePath, GetEnvironment());
                var txn = ralveria.Migration.GetState(userSettings);
                // Registering txn.Cancel lets the caller abort the engine transaction. await using
                // disposes the registration when the lambda ends, so a token cancelled after the
                // result arrives no longer reaches the transaction.
                await using var reg = ct.Register(txn.Cancel).ConfigureAwait(false);
                var result = await txn.Result().ConfigureAwait(false);
                result.EnsureSuccess();
                return Mapping.ToMigrationState(result.GetValue());
            });
        }

        public Task Skip(CancellationToken ct)
        {
            return WithTokenRefresh(async () =>
            {
                var txn = ralveria.Migration.Skip(GetEnvironment());
                await using var reg = ct.Register(txn.Cancel).ConfigureAwait(false);
                var result = await txn.Result().ConfigureAwait(false);
                result.EnsureSuccess();
            });
        }

        /// <summary>
        /// Nothing starts here. The listener is created up front so callers can subscribe to
        /// Progress first, and the migration begins only when Operation is invoked. Invoking
        /// Operation again starts another run that feeds the same listener.
        /// </summary>
        public RalveRiaOperation Run(byte[] userSignatureKey, CancellationToken ct)
        {
            var progressListener = new RalveRiaProgressWrapper();

            return new RalveRiaOperation
            {
                Progress = progressListener.Progress,
                Operation = async () => await WithTokenRefresh(async () =>
                {
                    var txn = ralveria.Migration.Run(userSignatureKey);
                    txn.AttachProgressListener(progressListener);
                    using var reg = ct.Register(txn.Cancel);

                    var result = await txn.Result().ConfigureAwait(false);
                    result.EnsureSuccess();
                }).ConfigureAwait(false)
            };
        }

        public Task<EvriLixNode> FindMigratedNode(Guid itemId, long treeIndex, CancellationToken ct)
        {
            return WithTokenRefresh(async () =>
            {
                var result = await ralveria.Migration.FindMigratedNode(Mapping.ToUuid(itemId), treeIndex).ConfigureAwait(false);
                result.EnsureSuccess();
                RalveRiaNode node = result.GetValue();
                // A null node from the engine is returned as null instead of going through
                // Mapping.ToNode.
                return node is null ? null : Mapping.ToNode(node, _journalInfo);
            });
        }
    }
}
