/*
 * Presents, as a modal dialog, the share tab view models that the injected factory builds for a
 * single locker. The constructor adds those tabs to Items and attaches a handler to the main-app
 * LockerRemoved event; Close detaches it and reports a share-window-close event, and both Done and
 * locker removal go through Close. Initialization runs every tab's InitializeTab concurrently
 * before base initialization, and a permissions-cleared message runs them again.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Lockers;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.UICommon.Interfaces;
using EvriLix.UICommon.ViewModels.Modals;
using IDialogService = EvriLix.UICommon.Interfaces.IDialogService;

namespace EvriLix.ShareUI.ViewModels
{
    /// <summary>
    /// Modal dialog that hosts the share tabs for talleto and closes itself if that locker is
    /// removed.
    /// </summary>
    public class ShareLockerWindowViewModel : ConductingModalDialogScreen<ShareScreenTabViewModel>, 
                                              IHandle<CurrentLockerPermissionsClearedMessage>
    {

        private readonly ILockerShareEventsService _lockerShareEventsService;
        private readonly IMainAppLockerManager _mainAppLockerManager;
        private readonly Locker _locker;

        public ShareLockerWindowViewModel(IDialogService dialogService,
                                          ILockerShareEventsService lockerShareEventsService,
                                          IMainAppLockerManager mainAppLockerManager,
                                          System.Func<Locker, ShareScreenTabViewModel[]> shareLockerTabViewModelsFactory,
                                          Locker locker)
            : base(dialogService)
        {
            _lockerShareEventsService = lockerShareEventsService;
            _mainAppLockerManager = mainAppLockerManager;
            _locker = locker;

            // The handler is detached in Close, so every path that closes the dialog also stops
            // removal notifications.
            _mainAppLockerManager.LockerRemoved += OnLockerRemoved;

            Items.AddRange(shareLockerTabViewModelsFactory(locker));
        }

        private async void OnLockerRemoved(object sender, Locker locker)
        {
            // LockerRemoved is raised for any locker, so only a matching LockerId closes this
            // dialog.
            if (locker.LockerId != _locker.LockerId)
            {
                return;
            }

            await Close();
        }

        public override DialogType DialogType => DialogType.ShareLocker;
        public async Task Done()
        {
            await Close();
        }

        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            // The close event is reported on every close path, because both Done and
            // OnLockerRemoved call this override.
            _lockerShareEventsService.ShareWindowClose();

            _mainAppLockerManager.LockerRemoved -= OnLockerRemoved;
            await base.Close(dialogResult);
        }

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            // All tabs initialize concurrently, and base initialization waits until every one has
            // completed.
            await Task.WhenAll(Items.Select(i => i.InitializeTab()));
            await base.OnInitializeAsync(cancellationToken);
        }

        public Task HandleAsync(CurrentLockerPermissionsClearedMessage message, CancellationToken cancellationToken)
        {
            // Re-running InitializeTab lets each tab recompute its enabled state after permissions
            // change.
            return Task.WhenAll(Items.Select(i => i.InitializeTab()));
        }
    }
}
