/*
 * Opens a new non-modal debug menu window bound to the injected view model. Each Show call creates
 * another window sharing that same view model.
 */
using EvriLix.Shared.Contracts;
using EvriLix.UI.DebugHelpers.ViewModels;
using EvriLix.UI.DebugHelpers.Views;

namespace EvriLix.UI.Services;

internal class DebugMenu : IDebugMenu
{
    private readonly DebugMenuViewModel _debugMenuViewModel;

    public DebugMenu(DebugMenuViewModel debugMenuViewModel)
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
