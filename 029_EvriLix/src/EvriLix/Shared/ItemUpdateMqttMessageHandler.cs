/*
 * Turns item created, updated and deleted events into UpdatedItem values on an observable. Each
 * value carries only the item id, so all three kinds look the same to subscribers. Events are
 * dropped while the user key pair is locked or when they lack an item id.
 */
using EvriLix.Shared.Enums.Mqtt;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using System;

namespace EvriLix.Shared
{
    internal class ItemUpdateMqttMessageHandler : IMqttMessageHandler, IMqttItemUpdateSource
    {
        private readonly IMediator _mediator;
        private readonly IUserKeyPairManager _userKeyPairManager;
        /// <summary>
        /// A plain Subject: subscribers receive only items published after they subscribe.
        /// </summary>
        private readonly Subject<UpdatedItem> _subject = new();
        
        public ItemUpdateMqttMessageHandler(IMediator mediator, IUserKeyPairManager userKeyPairManager)
        {
            _mediator = mediator;
            _userKeyPairManager = userKeyPairManager;
        }
        
        public Observable<UpdatedItem> UpdatedItemObservable => _subject;
        
        public bool CanHandle(Event message)
        {
            var eventType = message.Type;
            return eventType is NotificationCenterEventType.ItemDeleted or NotificationCenterEventType.ItemUpdated or NotificationCenterEventType.ItemCreated;
        }

        public void Handle(Event message)
        {
            // Events arriving while the key pair is locked are discarded, not queued.
            if (!_userKeyPairManager.IsKeyPairUnlocked())
            {
                return;
            }

            if (message.Attributes.ItemId is {} notNullableItemId)
            {
                _subject.OnNext(new UpdatedItem()
                {
                    ItemId = notNullableItemId,
                });
            }
        }
    }
}
