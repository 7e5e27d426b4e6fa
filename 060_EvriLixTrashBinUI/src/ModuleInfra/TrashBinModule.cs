/*
 * Autofac module that registers the trash bin view models, each as one shared instance for the
 * container's lifetime.
 */
using Autofac;
using EvriLix.Core.Modules;
using EvriLix.TrashBinUI.Interfaces;
using EvriLix.TrashBinUI.ViewModels;

namespace EvriLix.TrashBinUI.ModuleInfra
{
    public class TrashBinModule : EvriLixModule
    {
        protected override void RegisterTypes(ContainerBuilder builder)
        {
            builder.RegisterType<TrashBinSideBarViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<TrashBinSideBarInfoViewModel>().AsSelf().SingleInstance();
            // The confirmation dialog is registered only under its interface, which is the type
            // TrashBinSideBarViewModel's constructor asks for.
            builder.RegisterType<HardDeleteConfirmationViewModel>().As<IHardDeleteConfirmationViewModel>().SingleInstance();
        }
    }
}
