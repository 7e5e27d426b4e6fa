/*
 * Base for tab buttons, each supplying a sort order and a command-bound click action.
 */
using EvriLix.UI.Core;

namespace EvriLix.UI.ActivityList.ViewModels.Tabs;

public abstract partial class TabButtonViewModel : BaseViewModel
{
    public abstract int OrderNo { get; }

    [RelayCommand]
    public abstract Task ClickedAction();
}
