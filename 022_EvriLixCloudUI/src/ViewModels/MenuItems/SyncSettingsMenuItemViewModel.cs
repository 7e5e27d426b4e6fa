/*
 * Parent menu entry for cloud lockers that groups the sync mode items and disables itself while
 * the checksum fix manager reports the owning locker as broken. It recomputes that state on each
 * locker update and whenever a fix starts, a fix finishes or a broken checksum is detected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Languages;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.CloudUI.ViewModels.MenuItems
{
    public class SyncSettingsMenuItemViewModel : LockerListMenuItemViewModel, ICloudLockerMenuItemViewModel,
        IHandle<LockerFixFinishedMessage>, IHandle<LockerFixStartedMessage>, IHandle<BrokenChecksumDetectedMessage>
    {
        private readonly ILockerChecksumFixManager _lockerChecksumFixManager;

        public override int OrderNo => 10;
        public override string Header => Strings.SyncSettingsHeader;

        public SyncSettingsMenuItemViewModel(IEnumerable<ISyncSettingsMenuItemViewModel> children,
            IMainAppLockerManager lockerManager,
            ILockerChecksumFixManager lockerChecksumFixManager) : base(lockerManager)
        {
            _lockerChecksumFixManager = lockerChecksumFixManager;
            // The children are all registered sync mode items, sorted by OrderNo, so
            // cloud-and-local (10) comes before cloud-only (20).
            Children.AddRange(children.OrderBy(i => i.OrderNo));
            IsVisible = true;
        }
        
        /// <summary>
        /// Clicking the parent does nothing; the children carry the actions.
        /// </summary>
        public override Task OnClickCommand()
        {
            return Task.CompletedTask;
        }

        protected override void OnLockerUpdate()
        {
            SetFields();
        }

        private void SetFields()
        {
            IsEnabled = !_lockerChecksumFixManager.IsLockerBroken(Owner.Value.LockerId);
        }

        /// <summary>
        /// The messages are not filtered by locker, so any fix or detection event rechecks this
        /// item's own locker.
        /// </summary>
        public Task HandleAsync(LockerFixFinishedMessage message, CancellationToken cancellationToken)
        {
            SetFields();
            return Task.CompletedTask;
        }

        public Task HandleAsync(LockerFixStartedMessage message, CancellationToken cancellationToken)
        {
            SetFields();
            return Task.CompletedTask;
        }

        public Task HandleAsync(BrokenChecksumDetectedMessage message, CancellationToken cancellationToken)
        {
            SetFields();
            return Task.CompletedTask;
        }
    }
}
