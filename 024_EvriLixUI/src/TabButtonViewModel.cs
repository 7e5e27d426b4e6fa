/*
 * Abstract tab button that exposes an order number and a click action, which the attribute wraps
 * as a generated command.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public abstract partial class TabButtonViewModel : BaseViewModel
{
    public abstract int OrderNo { get; }

    [RelayCommand]
    public abstract Task ClickedAction();
}
