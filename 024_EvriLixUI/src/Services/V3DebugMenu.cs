/*
 * Shows a fresh non-modal DebugMenuView on each call, with the V3 debug view model as its data
 * context, so all such windows share that view model.
 */
using EvriLix.Shared.Contracts;
using EvriLix.UI.DebugHelpers.ViewModels;
using EvriLix.UI.DebugHelpers.Views;

namespace EvriLix.UI.Services;

internal class V3DebugMenu : IDebugMenu
{
	private readonly V3DebugMenuViewModel _debugMenuViewModel;

    public V3DebugMenu(V3DebugMenuViewModel debugMenuViewModel)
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
