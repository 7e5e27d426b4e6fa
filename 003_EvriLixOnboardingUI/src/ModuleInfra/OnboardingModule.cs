using Autofac;
using EvriLix.Core.Modules;
using EvriLix.OnboardingUI.Interfaces;
using EvriLix.OnboardingUI.Services;
using EvriLix.OnboardingUI.Services.PopupActions;
using EvriLix.OnboardingUI.Services.PopupEntitlements;
using EvriLix.OnboardingUI.ViewModels;
using EvriLix.OnboardingUI.ViewModels.Loading;

namespace EvriLix.OnboardingUI.ModuleInfra
{
    /// <summary>
    /// Registers the onboarding popups' services; the hosted EvriLix registers this module.
    /// </summary>
    public class OnboardingModule : EvriLixModule
    {
        protected override void RegisterTypes(ContainerBuilder builder)
        {
            builder.RegisterType<WindowWaitingService>().As<IWindowWaitingService>().SingleInstance();
            builder.RegisterType<EmptyPopupAction>().AsSelf().InstancePerDependency();
            builder.RegisterType<PreviewLocalPopupAction>().AsSelf().InstancePerDependency();
            builder.RegisterType<PreviewPopupAction>().AsSelf().InstancePerDependency();
            builder.RegisterType<EveryoneEntitlement>().AsSelf().SingleInstance();
            builder.RegisterType<EndOnboardingViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<LoadingViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<OnboardingOverlayViewModel>().AsSelf().SingleInstance();
        }
    }
}
