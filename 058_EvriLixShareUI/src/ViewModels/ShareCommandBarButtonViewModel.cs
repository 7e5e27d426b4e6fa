/*
 * Drives a share button on the command bar: it shows the button only if a feature toggle check
 * passes when the view attaches. It also recomputes whether the button is enabled from the current
 * container's locker each time certain event aggregator messages arrive. Clicking records a
 * top-menu share event and then opens access management for the current locker. Caliburn's Set
 * raises property change notifications, so bound controls follow each state change.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Lockers;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.ShareUI.ViewModels
{
    public class ShareCommandBarButtonViewModel : Screen, ICommandBarButton,
        IHandle<MountedLockerPathMessage>, IHandle<EmptyStateChangedMessage>, IHandle<TrashBinSelectedMessage>,
        IHandle<BrokenChecksumDetectedMessage>, IHandle<LockerFixFinishedMessage>
    {
        private readonly IFeatureToggleService _featureToggleService;
        private readonly ICurrentContainer      _currentContainer;
        private readonly ILockerAccessService   _lockerAccessService;
        private readonly ILockerShareEventsService _lockerShareEventsService;

        public int OrderNo { get; } = 30;

        private bool _isVisible;
        public bool IsToolTipVisible
        {
            get => _isToolTipVisible;
            set => Set(ref _isToolTipVisible, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        private bool _isEnabled;
        private bool _isToolTipVisible;

        private readonly ILockerChecksumFixManager _lockerChecksumFixManager;

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        public ShareCommandBarButtonViewModel(
            IFeatureToggleService featureToggleService,
            ICurrentContainer currentContainer,
            ILockerAccessService lockerAccessService,
            ILockerShareEventsService lockerShareEventsService,
            ILockerChecksumFixManager lockerChecksumFixManager)
        {
            _lockerChecksumFixManager = lockerChecksumFixManager;
            _featureToggleService    = featureToggleService;
            _currentContainer        = currentContainer;
            _lockerAccessService     = lockerAccessService;
            _lockerShareEventsService = lockerShareEventsService;
        }

        /// <summary>
        /// IsVisible keeps its default of false until the toggle service answers, so the button
        /// stays hidden during that wait.
        /// </summary>
        protected override async void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            IsVisible = await IsCloudShareEnabled();
        }

        public async Task OnClick()
        {
            // The share event is recorded before access management is awaited, so it is logged
            // even if ManageAccess later fails.
            _lockerShareEventsService.ManageShareFromTopMenu();
            await _lockerAccessService.ManageAccess(_currentContainer.GetLocker());
        }

        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            // Any mount hides the tooltip, which only the trash bin handler turns on.
            IsToolTipVisible = false;

            // This guard is needed because SetIsEnabled reads the locker without checking for
            // null.
            if (_currentContainer.GetLocker() == null)
            {
                IsEnabled = false;
                return Task.CompletedTask;
            }

            SetIsEnabled();

            return Task.CompletedTask;
        }

        /// <summary>
        /// All three conditions must hold, and &amp;&amp; stops at the first false one. For
        /// example, a cloud locker on an older container version yields false without querying the
        /// checksum fix manager.
        /// </summary>
        private void SetIsEnabled()
        {
            var locker = _currentContainer.GetLocker();
            IsEnabled = locker.IsCloudLocker()     &&
                        locker.HasNewestContainerVersion() &&
                        !_lockerChecksumFixManager.IsLockerBroken(locker.LockerId);
        }

        /// <summary>
        /// When a container exists, the cloud, format and checksum rules are applied as well.
        /// </summary>
        public Task HandleAsync(EmptyStateChangedMessage message, CancellationToken cancellationToken)
        {
            // The else branch covers both no container and a container whose locker is null.
            if (_currentContainer.HasValue && _currentContainer.GetLocker() != null)
                SetIsEnabled();
            else
                IsEnabled = false;
            return Task.CompletedTask;
        }

        private async Task<bool> IsCloudShareEnabled()
        {
            return await _featureToggleService.IsCloudShareEnabled();
        }

        public Task HandleAsync(TrashBinSelectedMessage message, CancellationToken cancellationToken)
        {
            // Selecting the trash bin disables the button whatever the current locker is, and
            // shows the tooltip instead.
            IsToolTipVisible = true;
            IsEnabled = false;

            return Task.CompletedTask;
        }

        public Task HandleAsync(BrokenChecksumDetectedMessage message, CancellationToken cancellationToken)
        {
            // Both checksum events re-run the same rule, so the enabled state follows the fix
            // manager's current broken flag for this locker.
            SetIsEnabled();
            return Task.CompletedTask;
        }

        public Task HandleAsync(LockerFixFinishedMessage message, CancellationToken cancellationToken)
        {
            SetIsEnabled();
            return Task.CompletedTask;
        }
    }
}
