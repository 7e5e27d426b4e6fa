/*
 * MediatR notification that carries the view model to show as the unauthenticated screen; the
 * constructor sets it once.
 */
using BaseViewModel = EvriLix.UI.Core.BaseViewModel;

namespace EvriLix.UI
{
    public class ActivateUnauthenticatedScreenMessage : MediatR.INotification
    {
        public ActivateUnauthenticatedScreenMessage(BaseViewModel screen)
        {
            Screen = screen;
        }

        public BaseViewModel Screen { get; }
    }
}
