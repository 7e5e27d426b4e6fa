/*
 * Shows the people a locker is shared with and keeps that list current as messages arrive from the
 * event aggregator. On activation it fetches the locker's share list through the share-status gRPC
 * service and builds one item view model per distinct receiver with the factory. A successful
 * access-removal message removes the matching row locally, a locker-item-updated message reloads
 * the whole list, a permissions-cleared message recomputes IsLockerReadonly, and a role-change
 * message mirrors its busy flag into IsBusy. The screen unsubscribes from the aggregator only when
 * it is closed, not on every deactivation.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Lockers;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Interfaces;
using EvriLix.ShareUI.Messages;

namespace EvriLix.ShareUI.ViewModels
{
    using EvriLix.ShareUI.Properties;

    public sealed class ShareLockerTabViewModel : ShareScreenTabViewModel,
                                                  IHandle<LockerAccessRemoveResultMessage>,
                                                  IHandle<LockerItemUpdatedMessage>,
                                                  IHandle<CurrentLockerPermissionsClearedMessage>,
                                                  IHandle<RoleChangeBusyMessage>
    {
        private readonly ILockerAllowedActionService _lockerAllowedActionService;
        private readonly IShareListItemViewModelFactory _shareListItemViewModelFactory;
        private readonly IShareStatusTrayGrpcService _shareStatusTrayGrpcService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly ILockerShareEventsService _lockerShareEventsService;
        private bool _isLockerReadonly;
        private bool _isBusy;

        public BindableCollection<ShareListItemViewModel> ShareListItems { get; } = new BindableCollection<ShareListItemViewModel>();

        public ShareLockerTabViewModel(ILockerAllowedActionService lockerAllowedActionService,
                                       IShareStatusTrayGrpcService shareStatusTrayGrpcService,
                                       IShareListItemViewModelFactory shareListItemViewModelFactory,
                                       IEventAggregator eventAggregator,
                                       ILockerDialogService lockerDialogService,
                                       ILockerShareEventsService lockerShareEventsService,
                                       Locker locker) 
            : base(locker)

        {
            DisplayName = Resources.InvitePeople;

            _lockerAllowedActionService = lockerAllowedActionService;
            _shareStatusTrayGrpcService = shareStatusTrayGrpcService;
            _shareListItemViewModelFactory = shareListItemViewModelFactory;
            _eventAggregator = eventAggregator;
            _lockerDialogService = lockerDialogService;
            _lockerShareEventsService = lockerShareEventsService;

            // Read-only is the inverse of owner access; HandleAsync for
            // CurrentLockerPermissionsClearedMessage repeats this check so the flag follows later
            // permission changes.
            IsLockerReadonly = !_lockerAllowedActionService.CanHandleOwnerAccess(locker); 
        }

        public bool IsLockerReadonly
        {
            get => _isLockerReadonly; private set => Set(ref _isLockerReadonly, value);
        }

        public bool IsBusy
        {
            get => _isBusy; private set => Set(ref _isBusy, value);
        }

        public async Task AddPeople()
        {
            // Without a locker there is nothing to share, so no dialog is opened.
            if (Locker == null)
            {
                return;
            }

            await _lockerDialogService.ShowAddPeopleToShareDialog(Locker);
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The list is loaded before the tab-opened event is reported and before base
            // activation runs.
            await LoadShareListItems();
            _lockerShareEventsService.ManageGenericShareTabOpened();
            await base.OnActivateAsync(cancellationToken);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);

            // A deactivation that does not close keeps the message handlers subscribed, so the tab
            // still reacts while it is hidden.
            if (!close)
                return;

            _eventAggregator.Unsubscribe(this);
        }

        private async Task LoadShareListItems()
        {
            var result = await _shareStatusTrayGrpcService.GetShareList(Locker.LockerId);
            // On a failed fetch the current rows are left in place rather than cleared.
            if (!result.Success)
                return;
            // Notifications are suspended while the list is rebuilt, so bound views receive one
            // Refresh instead of a change event per row; the finally block restores them even if a
            // factory Build call throws.
            ShareListItems.IsNotifying = false;
            ShareListItems.Clear();
            try
            {
                foreach (var item in result.Value)
                {
                    // Duplicates are compared with EqualsIgnoringCase and the first occurrence
                    // wins: if the result holds "Ann@x" and then "ann@x", only the "Ann@x" row is
                    // built.
                    if (ShareListItems.Any(i => item.ShareReceiver.EqualsIgnoringCase(i.ShareReceiver)))
                        continue;
                    ShareListItems.Add(await _shareListItemViewModelFactory.Build(Locker, item));
                }
            }
            finally
            {
                ShareListItems.IsNotifying = true;
                ShareListItems.Refresh();
            }
        }

        public Task HandleAsync(LockerAccessRemoveResultMessage message, CancellationToken cancellationToken)
        {
            // A failed removal leaves the list unchanged.
            if(!message.RemoveResult.Success)
            {
                return Task.CompletedTask;
            }

            // Uses the same comparison as LoadShareListItems, which keeps receivers unique, so at
            // most one row matches.
            var share = ShareListItems.FirstOrDefault(item => item.ShareReceiver.EqualsIgnoringCase(message.ShareReceiver));
            if (share != null)
            {
                ShareListItems.Remove(share);
            }

            return Task.CompletedTask;
        }

        public Task HandleAsync(LockerItemUpdatedMessage message, CancellationToken cancellationToken)
        {
            // Any update to the locker triggers a full reload rather than patching individual
            // rows.
            return LoadShareListItems();
        }

        public override Task InitializeTab()
        {
            // The tab is always enabled; what the user may change is governed separately by
            // IsLockerReadonly.
            IsEnabled = true;
            return Task.CompletedTask;
        }

        public Task HandleAsync(CurrentLockerPermissionsClearedMessage message, CancellationToken cancellationToken)
        {
            IsLockerReadonly = !_lockerAllowedActionService.CanHandleOwnerAccess(Locker);
            return Task.CompletedTask;
        }

        public Task HandleAsync(RoleChangeBusyMessage message, CancellationToken cancellationToken)
        {
            IsBusy = message.IsBusy;
            return Task.CompletedTask;
        }
    }
}
