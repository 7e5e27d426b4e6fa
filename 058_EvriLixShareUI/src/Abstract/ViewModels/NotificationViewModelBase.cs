/*
 * Base view model for one share notification in a panel. It wraps a ShareNotificationData and
 * exposes bindable header, body, local timestamp, icon and seen state. Derived classes fill in
 * Header, Body, Icon and Actions through the protected setters. When a
 * NotificationsPanelClosedMessage arrives, an unseen notification is marked seen once, by saving
 * an updated copy through the user settings manager and then setting IsSeen locally.
 */
using System;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.ShareUI.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Settings;

namespace EvriLix.ShareUI.Abstract.ViewModels;

public abstract class NotificationViewModelBase : Screen, INotificationViewModel,
    IHandle<NotificationsPanelClosedMessage>
{
    private string _header;
    private string _body;
    private DateTime _timeStamp;
    private System.Windows.Media.ImageSource _icon;
    private bool _isSeen;

    public BindableCollection<NotificationAction> Actions { get; private set; } = new();
    protected readonly IUserSettingsManager UserSettingsManager;

    public NotificationViewModelBase(ShareNotificationData item, IUserSettingsManager userSettingsManager)
    {
        UserSettingsManager = userSettingsManager;
        
        Notification = item;
        // A missing UpdatedAt becomes default(DateTime) before the conversion to local time.
        TimeStamp = item.UpdatedAt.GetValueOrDefault().ToLocalTime();
        IsSeen = item.IsSeen;
    }

    public ShareNotificationData Notification { get; protected set; }
    public string Header { get => _header; protected set => Set(ref _header, value); }
    public string Body { get => _body; protected set => Set(ref _body, value); }
    public DateTime TimeStamp { get => _timeStamp; protected set => Set(ref _timeStamp, value); }
    public System.Windows.Media.ImageSource Icon { get => _icon; protected set => Set(ref _icon, value); }
    public bool IsSeen { get => _isSeen; protected set => Set(ref _isSeen, value); }
    public NotificationType Type => Notification.Type;

    private void MarkAsSeen()
    {
        // Already-seen notifications return here, so closing the panel again does not write to the
        // settings manager again.
        if(IsSeen) return;
        // The clone is changed instead of Notification, so the unchanged original can be passed as
        // the old value next to the modified copy.
        var updatedNotification = (ShareNotificationData)Notification.Clone();
        
        updatedNotification.IsSeen = true;
        UserSettingsManager.UpdateShareNotification(Notification, updatedNotification, true);
        // The bound flag is flipped only after the settings update call returns.
        IsSeen = true;
    }

    public Task HandleAsync(NotificationsPanelClosedMessage message, CancellationToken cancellationToken)
    {
        MarkAsSeen();
        return Task.CompletedTask;
    }
}
