/*
 * Runs the migration check once after an unlock, when the cloud version upgrade feature is
 * enabled. A MasterPasswordEntered notification sets a flag only if the feature toggle is on. The
 * next LockersUpdated notification then asks MigrationStartService to check the lockers and clears
 * the flag, so each unlock leads to at most one check, and lockers updates without a preceding
 * unlock do nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using MediatR;
using EvriLix.Migration.Services;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Enums;
using EvriLix.Data.Contracts;
using EvriLix.FeatureToggle.Interfaces;

namespace EvriLix.Migration.ProcessManagers
{
    public class UnlockProcessManager : INotificationHandler<MasterPasswordEntered>, INotificationHandler<LockersUpdated>
    {
        private readonly IMigrationStartService _migrationStartService;
        private readonly IEvriLixFeatureConfig _evriLixFeatureConfig;

        /// <summary>
        /// Armed by an unlock and cleared by the first lockers update that follows it.
        /// </summary>
        private bool _isInitialized;

        public UnlockProcessManager(IMigrationStartService migrationStartService,
            IEvriLixFeatureConfig evriLixFeatureConfig)
        {
            _migrationStartService = migrationStartService;
            _evriLixFeatureConfig = evriLixFeatureConfig;
        }

        public async Task Handle(MasterPasswordEntered notification, CancellationToken cancellationToken)
        {
            if (!await _evriLixFeatureConfig.IsFeatureEnabled(FeatureEnum.CloudVersionUpgrade, false, cancellationToken))
            {
                return;
            }

            _isInitialized = true;
        }

        /// <summary>
        /// The tray's locker manager publishes LockersUpdated through the mediator on every change.
        /// </summary>
        public Task Handle(LockersUpdated notification, CancellationToken cancellationToken)
        {
            if (!_isInitialized)
            {
                return Task.CompletedTask;
            }

            _migrationStartService.CheckLockersAndAskUser();
            _isInitialized = false;
            return Task.CompletedTask;
        }
    }
}
