/*
 * Singleton created on start for Explorer that shows a recovery failure view model when asked.
 */
using EvriLix.Onboarding.Recovery.ViewModels;
using EvriLix.Services.KeysMigration;
using EvriLix.SystemBase.Utils;
using System;
using System.Threading.Tasks;

namespace EvriLix.Services.KeysMigrationService
{
    [AppScope(scope: Scope.Singleton, createOnStart: true, appUsing: AppUsing.Explorer)]
    public class KeysMigrationService : IKeysMigrationService
    {
        private Func<RecoveryFailViewModel> _recoveryFailViewModelFactory;

        public KeysMigrationService(Func<RecoveryFailViewModel> recoveryFailViewModelFactory)
        {
            _recoveryFailViewModelFactory = recoveryFailViewModelFactory;
        }

        public async Task ShowFailureMessage()
        {
            // Each call builds a new view model from the factory, and the returned task completes
            // when that view model's Show task does.
            await _recoveryFailViewModelFactory.Invoke().Show();
        }
    }
}
