/*
 * Login-scope screen that shows a loading text; on each activation it clears the header bar's
 * actions before the base activation runs.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shell;
using EvriLix.SystemBase.Utils;
using Caliburn.Micro;

namespace EvriLix.Onboarding
{
    [AppScope(Scope.Login, false, AppUsing.AllUI)]
    public class LoadingViewModel : Screen
    {
        private readonly HeaderBarViewModel _headerBarViewModel;

        private string _text;

        public LoadingViewModel(HeaderBarViewModel headerBarViewModel)
        {
            _headerBarViewModel = headerBarViewModel;
        }

        public string Text { get => _text; set => Set(ref _text, value); }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Clearing first keeps header actions from an earlier screen from staying visible
            // while loading.
            _headerBarViewModel.ClearActions();
            return base.OnActivateAsync(cancellationToken);
        }
    }
}
