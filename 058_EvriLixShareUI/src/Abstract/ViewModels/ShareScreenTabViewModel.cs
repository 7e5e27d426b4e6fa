/*
 * Base for share screen tabs bound to one locker. Subclasses load data in InitializeTab and,
 * through protected setters, decide whether the tab is enabled and which resource key supplies its
 * disabled tooltip.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Lockers;

namespace EvriLix.ShareUI.Abstract.ViewModels {
public abstract class ShareScreenTabViewModel : Screen
{
     private bool _isEnabled;
     private string _disabledTooltipResourceKey = Helpers.ResourceKeys.DEFAULT_DISABLED_SHARE_TAB_TOOLTIP_KEY;

    public abstract Task InitializeTab();

    protected ShareScreenTabViewModel(Locker locker)
    {
        Locker = locker;
    }
    public bool IsEnabled
    {
        get => _isEnabled;
        protected set => Set(ref _isEnabled, value);
    }

    public string DisabledTooltipResourceKey
    {
        get => _disabledTooltipResourceKey;
        protected set => Set(ref _disabledTooltipResourceKey, value);
    }

    protected Locker Locker { get; set; }
}
}
