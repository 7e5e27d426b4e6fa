/*
 * MediatR notification that names the view model to activate as the unlocked screen; TargetScreen
 * is set once by the constructor.
 */
using BaseViewModel = EvriLix.UI.Core.BaseViewModel;

namespace EvriLix.UI
{
    public class ActivateUnlockedScreenMessage : MediatR.INotification
    {
        public ActivateUnlockedScreenMessage(BaseViewModel targetScreen)
        {
            TargetScreen = targetScreen;
        }

        public BaseViewModel TargetScreen { get; }
    }
}
