using MediatR;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Mqtt;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Data;
using EvriLix.Shared.Enums.Mqtt;
using EvriLix.Shared.Models.Mqtt;
using R3;

namespace EvriLix.Shared.Services.Mqtt.Handlers;

/// <summary>
/// Converts item created, updated and deleted events into UpdatedItem notifications for observers.
/// </summary>
internal class ItemUpdateMqttMessageHandler : IMqttMessageHandler, IMqttItemUpdateSource
{
    private readonly IMediator _mediator;
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly Subject<UpdatedItem> _subject = new();

    public ItemUpdateMqttMessageHandler(
        IMediator mediator,
        IUserKeyPairManager userKeyPairManager)
    {
        _mediator = mediator;
        _userKeyPairManager = userKeyPairManager;
    }

    /// <summary>
    /// A plain subject, so late subscribers get no earlier updates.
    /// </summary>
    public Observable<UpdatedItem> UpdatedItemObservable => _subject;

    public bool CanHandle(Event message)
        => message.Type is NotificationCenterEventType.ItemCreated or NotificationCenterEventType.ItemUpdated or NotificationCenterEventType.ItemDeleted;

    public void Handle(Event message)
    {
        // The more optimal thing to do would be to queue the message and handle it once the key pair is unlocked, but let's
        // not complicate things and just ignore them if we're not logged in.
        if (!_userKeyPairManager.IsKeyPairUnlocked())
        {
            return;
        }

        // Events without an item id are ignored, since UpdatedItem needs one.
        if (message.Attributes.ItemId is not { } itemId)
        {
            return;
        }

        _subject.OnNext(new UpdatedItem
        {
            ItemId = itemId,
        });
    }
}
