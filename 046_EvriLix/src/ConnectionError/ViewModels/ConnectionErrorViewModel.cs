/*
 * A screen shown after a locker load failure, letting the user retry or contact support. Show
 * resets the retry flag, records that the screen is wanted and asks the shell to activate it. Hide
 * clears that record and requests the file explorer instead. The _shouldBeShown flag outlives
 * locking: ApplicationUnlockedMessage re-shows the screen only if it was wanted, and
 * UnauthenticatedMessage clears the flag so a later unlock does not bring the screen back.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.ConnectionError.Interfaces;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Core.Lockers;
using EvriLix.Core.Registry;
using EvriLix.Core.Topics.UserJourney;
using EvriLix.Data.Client.Messages;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;
using ActivateScreenMessage = EvriLix.Data.Client.Messages.ActivateScreenMessage;

namespace EvriLix.ConnectionError.ViewModels
{
    [AppScope(typeof(IConnectionErrorViewModel), Using = AppUsing.Transient)]
    public class ConnectionErrorViewModel : Screen, IConnectionErrorViewModel
        , IHandle<ApplicationUnlockedMessage>
        , IHandle<UnauthenticatedMessage>
    {
        private readonly ITaskManager _taskManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockersLoadGrpcService _lockersLoadGrpcService;
        private readonly IUserJourneyEventsService _userJourneyEventsService;

        private bool _isTryingAgain;
        /// <summary>
        /// True between Show and Hide or an UnauthenticatedMessage; read on unlock to decide
        /// whether to show this screen again.
        /// </summary>
        private bool _shouldBeShown;

        public ConnectionErrorViewModel(
            ITaskManager taskManager,
            IEventAggregator eventAggregator,
            ILockersLoadGrpcService lockersLoadGrpcService,
            IUserJourneyEventsService userJourneyEventsService)
        {
            _taskManager = taskManager;
            _eventAggregator = eventAggregator;
            _lockersLoadGrpcService = lockersLoadGrpcService;
            _userJourneyEventsService = userJourneyEventsService;
        }

        public bool IsTryingAgain
        {
            get => _isTryingAgain;
            set => Set(ref _isTryingAgain, value);
        }

        public void ContactSupport()
        {
            // Opens the support request page in an external process, then records the
            // contact-support user-journey event.
            ProcessStartHelper.StartProcess("https://support.example/hc/en-us/requests/new?&utm_medium=app&utm_source=win", "", true);
            _userJourneyEventsService.ContactSupportFromLockerLoadFail();
        }

        public async Task Show()
        {
            IsTryingAgain = false;
            _shouldBeShown = true;
            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }

        public async Task Hide()
        {
            _shouldBeShown = false;
            await _eventAggregator.PublishOnUIThreadAsync(new LoadFileExplorerMessage());
        }

        /// <summary>
        /// Reflects Caliburn's activation state, which is tracked separately from _shouldBeShown.
        /// </summary>
        public bool IsShown() => IsActive;

        public Task HandleAsync(
            ApplicationUnlockedMessage message,
            CancellationToken cancellationToken)
        {
            return _shouldBeShown ? Show() : Task.CompletedTask;
        }

        public Task HandleAsync(UnauthenticatedMessage message, CancellationToken cancellationToken)
        {
            _shouldBeShown = false;
            return Task.CompletedTask;
        }
    }
}
