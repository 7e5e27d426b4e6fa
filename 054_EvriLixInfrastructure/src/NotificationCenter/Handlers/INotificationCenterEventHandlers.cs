using EvriLix.Infrastructure.NotificationCenter.Contracts;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers;

// The handler of each notification-center event type: NotificationCenterEventTypeEnum names them
// (ClassType), and NotificationCenterClient resolves the one of each received event and hands it the event.
public interface IGroupShareCreatedNotificationHandler : INotificationCenterEventHandler { }
public interface IGroupShareRemovedNotificationHandler : INotificationCenterEventHandler { }
public interface IIdentityAddedToGroupNotificationHandler : INotificationCenterEventHandler { }
public interface IIdentityRemovedFromGroupNotificationHandler : INotificationCenterEventHandler { }
public interface IIdentityUpdateNotificationHandler : INotificationCenterEventHandler { }
public interface IItemCreateNotificationHandler : INotificationCenterEventHandler { }
public interface IItemDeleteNotificationHandler : INotificationCenterEventHandler { }
public interface IItemPermissionsChangedNotificationHandler : INotificationCenterEventHandler { }
public interface IItemShareAcceptNotificationHandler : INotificationCenterEventHandler { }
public interface IItemShareCreateNotificationHandler : INotificationCenterEventHandler { }
public interface IItemShareNewPendingNotificationHandler : INotificationCenterEventHandler { }
public interface IItemShareRejectNotificationHandler : INotificationCenterEventHandler { }
public interface IItemShareRemoveNotificationHandler : INotificationCenterEventHandler { }
public interface IItemUpdateNotificationHandler : INotificationCenterEventHandler { }
