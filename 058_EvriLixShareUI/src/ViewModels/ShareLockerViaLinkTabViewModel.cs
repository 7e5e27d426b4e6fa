/*
 * Drives the share-via-link tab: showing an existing link, creating a new one after the terms
 * agreement, and enabling the tab according to owner access and, for organization plans, the
 * guest-sharing setting. When the view loads, SetLayoutProperties reads the terms agreement and
 * fetches any existing link; GenerateLink records the agreement on the server if needed and then
 * creates a link. Both pass the returned data to PopulateDetailsAndDispose, which copies it into
 * the bound properties, keeps a reference for the delete dialog and disposes it. Status goes from
 * NotCreated to Valid or Invalid, and an invalidation message sets it back to Invalid.
 * InitializeTab and role-change messages both recompute IsEnabled through SetEnabledState.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using DevExpress.Mvvm;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Messages;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.ShareUI.ViewModels
{
    using EvriLix.ShareUI.Properties;

    public sealed class ShareLockerViaLinkTabViewModel : ShareScreenTabViewModel,
                                                         IHandle<LockerShareUrlInvalidatedMessage>,
                                                         IHandle<RoleChangeBusyMessage>
    {
        private readonly IShareStatusTrayGrpcService _shareStatusTrayGrpcService;
        private readonly IShareCreateTrayGrpcService _shareCreateTrayGrpcService;
        private readonly IShareLockerViaLinkEventsService _shareLockerViaLinkEventService;
        private readonly IOrganizationSettingsGrpcService _organizationSettingsGrpcService;
        private readonly ILockerAllowedActionService _lockerAllowedActionService;
        private readonly ICurrentUser _currentUser;
        private readonly ILinkOpener _linkOpener;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerDialogService _lockerDialogService;
        private bool _hasAgreedToTermsAndConditions;
        private string _url;
        private string _expiresOn;
        private string _securityCode;
        private bool _isLinkExpired;
        private bool _hasUserId;
        private ShareLinkStatus _status;
        private string _statusMessage;
        private ShareLockerViaLinkData _shareLockerViaLinkData;

        public ShareLockerViaLinkTabViewModel(IShareStatusTrayGrpcService shareStatusTrayGrpcService,
                                              IShareCreateTrayGrpcService shareCreateTrayGrpcService,
                                              IOrganizationSettingsGrpcService organizationSettingsGrpcService,
                                              IShareLockerViaLinkEventsService shareLockerViaLinkEventService,
                                              ILinkOpener linkOpener,
                                              IEventAggregator eventAggregator,
                                              ICurrentUser currentUser,
                                              ILockerAllowedActionService lockerAllowedActionService,
                                              ILockerDialogService lockerDialogService,
                                              Locker locker)
            : base(locker)
        {
            DisplayName = Resources.ShareViaLink;

            _shareStatusTrayGrpcService = shareStatusTrayGrpcService;
            _shareCreateTrayGrpcService = shareCreateTrayGrpcService;
            _organizationSettingsGrpcService = organizationSettingsGrpcService;
            _lockerAllowedActionService = lockerAllowedActionService;
            _shareLockerViaLinkEventService = shareLockerViaLinkEventService;
            _eventAggregator = eventAggregator;
            _linkOpener = linkOpener;
            _currentUser = currentUser;
            _lockerDialogService = lockerDialogService;

            // These commands only open the terms-of-service and privacy-policy pages through the
            // link opener.
            TosClickCommand = new DelegateCommand(OpenTOS);
            PrivacyPolicyClickCommand = new DelegateCommand(OpenPrivacyPolicy);

            // Until the view loads and SetLayoutProperties finishes, the tab shows the loading
            // message.
            Status = ShareLinkStatus.NotCreated;
            StatusMessage = Resources.LoadingLink;
        }

        public IDelegateCommand TosClickCommand { get; private set; }
        public IDelegateCommand PrivacyPolicyClickCommand { get; private set; }

        public bool HasAgreedToTermsAndConditions
        {
            get => _hasAgreedToTermsAndConditions;
            set => Set(ref _hasAgreedToTermsAndConditions, value);
        }

        public string Url
        {
            get => _url;
            set => Set(ref _url, value);
        }

        public string ExpiresOn
        {
            get => _expiresOn;
            set => Set(ref _expiresOn, value);
        }

        public string SecurityCode
        {
            get => _securityCode;
            set => Set(ref _securityCode, value);
        }

        public bool IsLinkExpired
        {
            get => _isLinkExpired;
            set => Set(ref _isLinkExpired, value);
        }

        public bool HasUserId
        {
            get => _hasUserId;
            set => Set(ref _hasUserId, value);
        }

        public ShareLinkStatus Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => Set(ref _statusMessage, value);
        }

        public async Task GenerateLink()
        {
            // Switching back to NotCreated with the generating message covers the time the
            // requests are in flight.
            Status = ShareLinkStatus.NotCreated;
            StatusMessage = Resources.GeneratingLink;

            // The short-circuit means the agreement is sent to the server only when it is not
            // already recorded; if recording fails, no link is requested and the failure toast is
            // shown.
            if (!HasAgreedToTermsAndConditions && !(await _shareStatusTrayGrpcService.SetShareViaLinkTermsAgreementStatus()).Success)
            {
                Status = ShareLinkStatus.Invalid;
                SendFailureToast();
                return;
            }

            // Setting the flag locally lets a later GenerateLink skip the agreement call.
            HasAgreedToTermsAndConditions = true;

            var result = await _shareCreateTrayGrpcService.ShareLockerViaLink(Locker.LockerId);
            if (!result.Success)
            {
                Status = ShareLinkStatus.Invalid;
                SendFailureToast();
                return;
            }

            PopulateDetailsAndDispose(result.Value);
            Status = ShareLinkStatus.Valid;
        }

        /// <summary>
        /// The layout is loaded when the view is loaded, not on activation, so OnActivateAsync only
        /// reports the tab-opened event.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            await SetLayoutProperties();
        }

        public override async Task InitializeTab()
        {
            // At initialization no role change is pending, so the busy flag is false.
            await SetEnabledState(false);
        }

        public async Task OpenDeleteLink()
        {
            // Passes the link data kept by the most recent PopulateDetailsAndDispose call; this is
            // null if no link has been loaded.
            await _lockerDialogService.ShowShareLockerViaLinkDeleteScreen(_shareLockerViaLinkData);
        }

        public void LinkCopied(object sender, RoutedEventArgs e)
        {
            _shareLockerViaLinkEventService.SendCopyLink();
        }

        public void CodeCopied(object sender, RoutedEventArgs e)
        {
            _shareLockerViaLinkEventService.SendCopySecurityCode();
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            _shareLockerViaLinkEventService.ManageShareLockerViaLinkTabOpened();
            return base.OnActivateAsync(cancellationToken);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);

            // As in the invite tab, only an actual close unsubscribes from the aggregator.
            if (!close)
                return;

            _eventAggregator.Unsubscribe(this);
        }

        private async Task<bool> GetShareViaLinkTermsAgreementStatus()
        {
            var result = await _shareStatusTrayGrpcService.GetShareViaLinkTermsAgreementStatus();

            // A failed call is treated as no agreement, which in turn hides any existing link in
            // SetLayoutProperties.
            return result.Success && result.Value;
        }

        private void OpenTOS()
        {
            _linkOpener.ShowShareViaLinkTermsOfService();
        }

        private void OpenPrivacyPolicy()
        {
            _linkOpener.ShowShareViaLinkPrivacyPolicy();
        }

        private void SendFailureToast()
        {
            _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(Resources.FailedToGenerateLink, ToastNotificationResult.Error));
        }

        private void PopulateDetailsAndDispose(ShareLockerViaLinkData shareLockerViaLinkData)
        {
            // The field is assigned before the null check, so a null result also clears previously
            // stored link data.
            _shareLockerViaLinkData = shareLockerViaLinkData;
            if (shareLockerViaLinkData == null)
                return;

            try
            {
                Url = shareLockerViaLinkData.Url;
                // Formatted with the invariant culture as full month name, two-digit day and
                // four-digit year, so the text does not vary with the user's locale.
                ExpiresOn = shareLockerViaLinkData.ExpiresOn.ToLocalTime().ToString("MMMM dd, yyyy", CultureInfo.InvariantCulture);
                SecurityCode = OneTimePasswordGenerator.OTPBytesToString(shareLockerViaLinkData.SecurityCodeBytes);
                // The expiry is compared with the current UTC time.
                IsLinkExpired = shareLockerViaLinkData.ExpiresOn < DateTime.UtcNow;
                // HasUserId is true only when the temporary user id is not empty.
                HasUserId = !shareLockerViaLinkData.TemporaryUserId.IsEmpty();
            }
            finally
            {
                // Disposal runs in finally, so it happens even if one of the conversions above
                // throws; the reference in _shareLockerViaLinkData is still kept.
                shareLockerViaLinkData.Dispose();
            }
        }

        private async Task SetLayoutProperties()
        {
            // The agreement is read first because an existing link is shown only to a user who has
            // agreed.
            HasAgreedToTermsAndConditions = await GetShareViaLinkTermsAgreementStatus();

            var result = await _shareCreateTrayGrpcService.TryFetchLockerGeneratedLink(Locker.LockerId);
            // All three conditions must hold: the fetch succeeded, it returned data, and the terms
            // were accepted; otherwise the tab shows Invalid and the user has to generate a link.
            if (result.Success && result.Value != null && HasAgreedToTermsAndConditions)
            {
                PopulateDetailsAndDispose(result.Value);
                Status = ShareLinkStatus.Valid;
            }
            else
            {
                Status = ShareLinkStatus.Invalid;
            }
        }

        private async Task SetEnabledState(bool isBusy)
        {
            // Owner access is checked without a locker argument here, unlike in the invite tab.
            var isEnabled = _lockerAllowedActionService.CanHandleOwnerAccess();

            // Non-organization plans skip the organization-setting call; enabled then means not
            // busy and having owner access.
            if (_currentUser.User.UserPlan != UserPlan.Organization)
            {
                IsEnabled = !isBusy && isEnabled;
                return;
            }

            var result = await _organizationSettingsGrpcService.GetOrganizationGuestSharingSetting();

            // The tooltip key is set only when the user has owner access but the organization
            // setting is false, so the disabled tab explains itself.
            if (isEnabled && !result.Value)
            {
                DisabledTooltipResourceKey = "ShareViaLinkOrganisationDisabled";
            }

            // Every condition must be true: not busy, owner access, a successful settings call,
            // and guest sharing allowed. For example, an owner who is not busy in an organization
            // that disables guest sharing gets a disabled tab with the tooltip above.
            IsEnabled = !isBusy && isEnabled && result.Success && result.Value;
        }

        public Task HandleAsync(LockerShareUrlInvalidatedMessage message, CancellationToken cancellationToken)
        {
            // Only the status changes; Url, ExpiresOn and the other details keep their last
            // values.
            Status = ShareLinkStatus.Invalid;
            return Task.CompletedTask;
        }

        public async Task HandleAsync(RoleChangeBusyMessage message, CancellationToken cancellationToken)
        {
            // The tab is disabled at once so it can't be used while SetEnabledState awaits the
            // organization setting.
            IsEnabled = false;
            await SetEnabledState(message.IsBusy);
        }
    }
}
