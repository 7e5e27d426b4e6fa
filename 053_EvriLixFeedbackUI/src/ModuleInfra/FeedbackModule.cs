/*
 * Autofac module that wires the feedback UI into the container. RegisterTypes registers the NPS
 * view models and services, then the basic-feedback view models and services, and finally the
 * dialog container view model and the display service. Every one is registered as a single
 * instance, so all resolvers share one object and whatever state it holds. RegisterGrpcClients
 * adds a client for the NPS management contract through the IPC router it is given, while
 * RegisterGrpcServices hosts nothing.
 */
using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using EvriLix.Core.Contracts.Feedback;
using EvriLix.Core.Modules;
using EvriLix.FeedbackUI.Interfaces;
using EvriLix.FeedbackUI.Interfaces.Feedback;
using EvriLix.FeedbackUI.Interfaces.Nps;
using EvriLix.FeedbackUI.Services;
using EvriLix.FeedbackUI.Services.Feedback;
using EvriLix.FeedbackUI.ViewModels;
using EvriLix.FeedbackUI.ViewModels.Feedback;
using EvriLix.FeedbackUI.ViewModels.NPS;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.FeedbackUI.Services.Nps;

namespace EvriLix.FeedbackUI.ModuleInfra
{
    public class FeedbackModule : EvriLixModuleWithIpc
    {
        /// <summary>
        /// Hands the IPC router to the base module; this class keeps no reference of its own.
        /// </summary>
        public FeedbackModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter) { }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            this.RegisterNpsViewModels(builder);
            this.RegisterNpsServices(builder);

            this.RegisterBasicFeedbackViewModels(builder);
            this.RegisterBasicFeedbackServices(builder);

            // AsSelf means consumers must depend on the concrete container view model type, and
            // SingleInstance makes them all share one container.
            builder.RegisterType<FeedbackDialogContainerViewModel>().AsSelf().SingleInstance();
            // The display service can be resolved only through IFeedbackDisplayService, not
            // through its concrete type.
            builder.RegisterType<FeedbackDisplayService>().As<IFeedbackDisplayService>().SingleInstance();
        }

        /// <summary>
        /// Left empty because this module hosts no gRPC services of its own.
        /// </summary>
        protected override void RegisterGrpcServices(ContainerBuilder builder) { }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            // Makes INpsManagementGrpcService resolvable through a client built on the router
            // passed in.
            builder.RegisterClientOfType<INpsManagementGrpcService>(ipcClientRouter);
        }

        private void RegisterNpsViewModels(ContainerBuilder builder)
        {
            // The same form view model is returned on every resolve, so any state it holds carries
            // over between openings.
            builder.RegisterType<NpsFormViewModel>().AsSelf().SingleInstance();
        }

        private void RegisterNpsServices(ContainerBuilder builder)
        {
            builder.RegisterType<NpsRulesService>().As<INpsRulesService>().SingleInstance();
            builder.RegisterType<NpsSubmissionService>().As<INpsSubmissionService>().SingleInstance();
        }

        private void RegisterBasicFeedbackViewModels(ContainerBuilder builder)
        {
            // Each basic-feedback step view model is a singleton, so navigating back to a step
            // reuses the earlier instance and its state.
            builder.RegisterType<FeedbackBusyViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<FeedbackFormViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<FeedbackThanksSupportViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<FeedbackThanksViewModel>().AsSelf().SingleInstance();
        }

        private void RegisterBasicFeedbackServices(ContainerBuilder builder)
        {
            // Navigator and next-date handler are exposed only by interface, one shared instance
            // each.
            builder.RegisterType<BasicFeedbackNavigator>().As<IBasicFeedbackNavigator>().SingleInstance();
            builder.RegisterType<BasicFeedbackNextDateHandler>().As<IBasicFeedbackNextDateHandler>().SingleInstance();
        }
    }
}
