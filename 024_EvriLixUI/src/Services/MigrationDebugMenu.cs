/*
 * Opens a new non-modal DebugMenuView bound to the migration debug view model. Repeated Show calls
 * open separate windows that share one view model instance.
 */
using EvriLix.Shared.Contracts;
using EvriLix.UI.DebugHelpers.ViewModels;
using EvriLix.UI.DebugHelpers.Views;

namespace EvriLix.UI.Services;

internal class MigrationDebugMenu : IDebugMenu
{
	private readonly MigrationDebugMenuViewModel _debugMenuViewModel;

    public MigrationDebugMenu(MigrationDebugMenuViewModel debugMenuViewModel)
    {
	    _debugMenuViewModel = debugMenuViewModel;
    }

    public void Show()
    {
	    var debugMenuView = new DebugMenuView
	    {
		    DataContext = _debugMenuViewModel
	    };
	    debugMenuView.Show();
    }
}
