using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Models;

namespace EvriLix.ShareUI.Services;

/// <summary>
/// The app's side of IClientGrpcShareEventsBroadcaster, which the tray calls: a file's new share
/// link and a locker's changed item are handed to the views as event-aggregator messages.
/// </summary>
public class ClientGrpcShareEventsBroadcaster : IGrpcService<IClientGrpcShareEventsBroadcaster>, IGrpcServiceBuilder, IClientGrpcShareEventsBroadcaster
{
    private readonly IEventAggregator _eventAggregator;

    public ClientGrpcShareEventsBroadcaster(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
    }

    public Task NotifyShareFileViaLinkGenerated(Guid fileId, ShareFileViaLinkData shareViaLinkData) =>
        _eventAggregator.PublishOnUIThreadAsync(new ShareViaLinkGeneratedForFileMessage(fileId, shareViaLinkData));

    public Task NotifyLockerItemUpdated(Guid lockerId) =>
        _eventAggregator.PublishOnUIThreadAsync(new LockerItemUpdatedMessage(lockerId));
}
