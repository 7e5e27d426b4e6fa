/*
 * A command-bar button that opens and closes the notifications drop-down and shows the unread
 * indicator. Its visibility is set once during initialization from the cloud-share feature toggle.
 * Clicks and ToggleNotificationsDropDownMessage both go through ToggleDropDown, which flips
 * IsDropDownActive. On closing, it publishes NotificationsPanelClosedMessage and clears the
 * indicator when every listed notification has been seen. UpdateNotificationIndicatorMessage sets
 * the indicator straight from the event aggregator.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.ShareUI.Messages;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.CommandBar.ViewModels
{
    /// <summary>
    /// Registered as an ICommandBarButton with transient lifetime, so each resolution gets its own
    /// instance and its own drop-down state.
    /// </summary>
    [AppScope(typeof(ICommandBarButton), Using = AppUsing.Transient)]
    public class NotificationsCommandBarButtonViewModel : Screen, ICommandBarButton
        , IHandle<UpdateNotificationIndicatorMessage>
        , IHandle<ToggleNotificationsDropDownMessage>
    {
        private readonly IFeatureToggleService _featureToggleService;
        private readonly IEventAggregator _eventAggregator;
        private readonly INotificationListService _notificationListService;

        private bool _isVisible;
        private bool _isDropDownActive;
        private NotificationUiIndicator _notificationUiIndicator;

        public int OrderNo => 40;

        public bool IsToolTipVisible => false;

        public bool IsEnabled => true;

        public bool IsVisible
        {
            get => _isVisible;
            // Caliburn's Set raises property-change notification only when the value differs,
            // which keeps the bound view in step.
            set => Set(ref _isVisible, value);
        }

        public NotificationUiIndicator NotificationUiIndicator
        {
            get => _notificationUiIndicator;
            set => Set(ref _notificationUiIndicator, value);
        }

        public bool IsDropDownActive
        {
            get => _isDropDownActive;
            set => Set(ref _isDropDownActive, value);
        }

        public NotificationsContainerViewModel NotificationsDropDownViewModel { get; }

        public NotificationsCommandBarButtonViewModel(
            NotificationsContainerViewModel notificationsContainerViewModel,
            IFeatureToggleService featureToggleService,
            IEventAggregator eventAggregator,
            INotificationListService notificationListService)
        {
            NotificationsDropDownViewModel = notificationsContainerViewModel;
            _featureToggleService = featureToggleService;
            _eventAggregator = eventAggregator;
            _notificationListService = notificationListService;
        }

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            await base.OnInitializeAsync(cancellationToken);
            // Awaited after base initialization; _isVisible starts false, so the button stays
            // hidden until the toggle answers.
            IsVisible = await _featureToggleService.IsCloudShareEnabled();
        }

        public async Task OnClick()
        {
            await ToggleDropDown();
        }

        public Task HandleAsync(UpdateNotificationIndicatorMessage message, CancellationToken cancellationToken)
        {
            NotificationUiIndicator = message.Indicator;
            return Task.CompletedTask;
        }

        public async Task HandleAsync(ToggleNotificationsDropDownMessage message, CancellationToken cancellationToken)
        {
            // The message carries the wanted state, and returning when it already matches keeps
            // the drop-down from flipping the wrong way. For example, asking for active while
            // already active does nothing, while asking for inactive while active toggles once to
            // closed.
            if (message.IsDropdownActive == IsDropDownActive)
            {
                return;
            }

            await ToggleDropDown();
        }

        private async Task ToggleDropDown()
        {
            // Opening needs no further work; everything after this return runs only when the
            // drop-down has just closed.
            IsDropDownActive = !IsDropDownActive;

            if (IsDropDownActive)
            {
                return;
            }

            await _eventAggregator.PublishOnUIThreadAsync(new NotificationsPanelClosedMessage());

            // With no notifications the indicator is left alone; All would return true on an empty
            // list and would otherwise set NoNotifications.
            if (_notificationListService.Notifications.Count == 0)
            {
                return;
            }

            // If any notification is still unseen, the indicator keeps its current value.
            if (_notificationListService.Notifications.All(x => x.IsSeen))
            {
                NotificationUiIndicator = NotificationUiIndicator.NoNotifications;
            }
        }
    }
}
