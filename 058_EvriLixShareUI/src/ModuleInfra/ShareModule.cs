/*
 * Autofac module that registers the share UI's types through the helpers called in RegisterTypes.
 * View models and dialogs resolve a new instance per dependency. The factory, command-bar button,
 * access service and permission managers are singletons. The three context-menu items are
 * registered only as ICloudLockerMenuItemViewModel, so consumers get them as a collection of that
 * interface. The twelve notification view models are self-registered.
 * CachedLockerPermissionManager decorates ILockerPermissionManager. One gRPC service type is
 * registered, and no gRPC clients are.
 */
using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Core.Modules;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Enums;
using EvriLix.ShareUI.Interfaces;
using EvriLix.ShareUI.Services;
using EvriLix.ShareUI.ViewModels;
using EvriLix.ShareUI.MenuItems;
using EvriLix.ShareUI.Models.MenuItems;
using EvriLix.ShareUI.ViewModels.Notifications;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.Services.LockerDialog.ViewModels;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using EvriLix.UserAccess.Services;

namespace EvriLix.ShareUI.ModuleInfra;

public class ShareModule : EvriLixModuleWithIpc
{
    /// <summary>
    /// The IPC router is handed to the base module, which passes it to RegisterGrpcClients.
    /// </summary>
    public ShareModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter)
    {
    }

    protected override void RegisterTypes(ContainerBuilder builder)
    {
        RegisterInstancePerDependency(builder);
        RegisterSingleInstance(builder);
        RegisterMenuItems(builder);
        RegisterNotifications(builder);
        RegisterDecorators(builder);
    }

    private static void RegisterInstancePerDependency(ContainerBuilder builder)
    {
        builder.RegisterType<AddPeopleViewModel>().InstancePerDependency();
        builder.RegisterType<ShareLockerWindowViewModel>().InstancePerDependency();
        builder.RegisterType<ShareInputViewModel>().InstancePerDependency();
        builder.RegisterType<EmailListItemViewModel>().InstancePerDependency();
        builder.RegisterType<GroupListItemViewModel>().InstancePerDependency();
        builder.RegisterType<ShareFileViaLinkViewModel>().InstancePerDependency();
        // These two lines register both tab view models under ShareScreenTabViewModel, so
        // resolving an enumerable of that type yields both tabs.
        builder.RegisterType<ShareLockerTabViewModel>().As<ShareScreenTabViewModel>().InstancePerDependency();
        builder.RegisterType<ShareLockerViaLinkTabViewModel>().As<ShareScreenTabViewModel>().InstancePerDependency();
        builder.RegisterType<RemoveShareAccessConfirmationViewModel>().InstancePerDependency();
        builder.RegisterType<DeleteSharedLockerLinkViewModel>().InstancePerDependency();
        builder.RegisterType<DeleteSharedFileLinkViewModel>().InstancePerDependency();
        builder.RegisterType<LeaveLockerConfirmationViewModel>().InstancePerDependency();
        builder.RegisterType<RemoveFromSideBarConfirmationViewModel>().InstancePerDependency();
    }

    private static void RegisterSingleInstance(ContainerBuilder builder)
    {
        builder.RegisterType<ReadonlyLockerWarningViewModel>().SingleInstance();
        builder.RegisterType<ShareListItemViewModelFactory>().As<IShareListItemViewModelFactory>().SingleInstance();
        // AsImplementedInterfaces makes the type resolvable through each of its interfaces, but
        // not by its concrete type. All interfaces share the single instance.
        builder.RegisterType<ShareCommandBarButtonViewModel>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<LockerAccessService>().AsImplementedInterfaces().SingleInstance();
        
        builder.RegisterType<LockerPermissionManager>().As<ILockerPermissionManager>().SingleInstance();
        // This registration is separate from the decorator registered in RegisterDecorators. It is
        // the only way the type is exposed as IFeatureLockerActionValidator.
        builder.RegisterType<CachedLockerPermissionManager>().As<IFeatureLockerActionValidator>().SingleInstance();
    }
    
    private static void RegisterDecorators(ContainerBuilder builder)
    {
        // Any resolve of ILockerPermissionManager returns LockerPermissionManager wrapped in
        // CachedLockerPermissionManager, so callers reach the inner manager through the wrapper.
        builder.RegisterDecorator<CachedLockerPermissionManager, ILockerPermissionManager>();
    }

    private static void RegisterMenuItems(ContainerBuilder builder)
    {
        // Each item is exposed only through the shared interface. Its OrderNo, not the
        // registration order, is what places it in the menu.
        builder.RegisterType<LeaveLockerMenuItemViewModel>().As<ICloudLockerMenuItemViewModel>().InstancePerDependency();
        builder.RegisterType<ShareLockerMenuItemViewModel>().As<ICloudLockerMenuItemViewModel>().InstancePerDependency();
        builder.RegisterType<ShareSeparatorMenuItemViewModel>().As<ICloudLockerMenuItemViewModel>().InstancePerDependency();
    }

    private static void RegisterNotifications(ContainerBuilder builder)
    {
        // The notification view models are registered without a lifetime, so Autofac's default
        // gives a new instance per resolve, and without As, so they resolve by concrete type.
        builder.RegisterType<InvitedFirstTimeNotificationViewModel>();
        builder.RegisterType<LockerRejectedNotificationViewModel>();
        builder.RegisterType<InvitedNotificationViewModel>();
        builder.RegisterType<ShareRemovedNotificationViewModel>();
        builder.RegisterType<LockerSharedNotificationViewModel>();
        builder.RegisterType<UserRemovedFromGroupNotificationViewModel>();
        builder.RegisterType<UserAddedToGroupNotificationViewModel>();
        builder.RegisterType<GroupShareReceivedNotificationViewModel>();
        builder.RegisterType<UserAccessExpiredNotificationViewModel>();
        builder.RegisterType<GroupShareRemovedNotificationViewModel>();
        builder.RegisterType<UserGroupAccessGrantedNotificationViewModel>();
        builder.RegisterType<UserGroupAccessRemovedNotificationViewModel>();
    }

    /// <summary>
    /// This module registers no gRPC clients; the override is empty.
    /// </summary>
    protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
    {
    }

    protected override void RegisterGrpcServices(ContainerBuilder builder)
    {
        builder.RegisterGrpcServiceType<ClientGrpcShareEventsBroadcaster>();
    }
}
