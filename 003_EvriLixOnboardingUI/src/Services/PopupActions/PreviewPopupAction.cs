/*
 * Popup action chosen by ConditionalPopupAction from a condition fixed at construction, which is
 * true unless the current container is a cloud locker.
 */
using Autofac;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.OnboardingUI.Services.PopupActions
{
    public class PreviewPopupAction : ConditionalPopupAction<PreviewLocalPopupAction, EmptyPopupAction>
    {
        public PreviewPopupAction(IComponentContext componentContext, ICurrentContainer currentContainer) : 
            base(componentContext, !currentContainer.IsCloudLocker)
        {
        }
    }
}
