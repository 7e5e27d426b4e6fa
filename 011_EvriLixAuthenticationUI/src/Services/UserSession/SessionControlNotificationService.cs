/*
 * Handles a logout request that arrives through the event aggregator. It first asks for
 * confirmation when file operations other than sync are active, then again when started processes
 * are still running. Declining either prompt silently cancels the logout. After that it starts
 * four things together: the logging-out screen, closing the feedback container, the logout-begin
 * broadcast and server-side unauthentication. If any of them fails, the error is logged and a
 * localized failure message is shown.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.FeedbackUI.Messages;
using EvriLix.Data.Contracts.Cleanup;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.Logging.Interfaces;

namespace EvriLix.AuthenticationUI.Services.UserSession
{
    public class SessionControlNotificationService : IHandle<LogoutRequestedMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IAuthScreenActivator _authScreenActivator;
        private readonly IMelranexLogger _logger;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IProcessStartService _processStartService;
        private readonly IDataCleanupGrpcService _dataCleanupGrpcService;

        public SessionControlNotificationService(
            IEventAggregator eventAggregator,
            IAuthScreenActivator authScreenActivator,
            IMelranexLogger logger,
            IMessageDialogService messageDialogService,
            IFileSystemManager fileSystemManager,
            ILockerDialogService lockerDialogService,
            IProcessStartService processStartService,
            IDataCleanupGrpcService dataCleanupGrpcService
        )
        {
            _eventAggregator = eventAggregator;
            _authScreenActivator = authScreenActivator;
            _logger = logger;
            _messageDialogService = messageDialogService;
            _fileSystemManager = fileSystemManager;
            _lockerDialogService = lockerDialogService;
            _processStartService = processStartService;
            _dataCleanupGrpcService = dataCleanupGrpcService;
        }

        /// <summary>
        /// The cancellation token is ignored; the logout runs to completion or to a declined
        /// prompt.
        /// </summary>
        public Task HandleAsync(LogoutRequestedMessage message, CancellationToken cancellationToken)
        {
            return LogoutUser();
        }

        private async Task LogoutUser()
        {
            // The && short-circuits, so the prompt appears only while such operations exist. Any
            // answer other than Yes aborts the logout.
            if (_fileSystemManager.AnyOperationsExceptSync() &&
                await _lockerDialogService.ShowConfirmCloseWhileEncrypting() != DialogResult.Yes)
            {
                return;
            }

            // This check comes after the first prompt, so the user may be asked twice in a row
            // before logout proceeds.
            if (_processStartService.AnyRunning() &&
                await _lockerDialogService.ShowLockerFilesInUseDialog() != DialogResult.Yes)
            {
                return;
            }

            // Each call is made while the array is built, before anything is awaited. The screen
            // change, the two messages and Unauthenticate therefore run concurrently, with no
            // ordering among them.
            var tasks = new[]
            {
                _authScreenActivator.ActivateLoggingOutProgressScreen(),
                _eventAggregator.PublishOnUIThreadAsync(new CloseFeedbackContainerMessage()),
                _eventAggregator.PublishOnUIThreadAsync(new LogoutBeginMessage()),
                _dataCleanupGrpcService.Unauthenticate()
            };

            try
            {
                // Awaiting WhenAll waits for all four tasks. If any fail, the first exception
                // lands in the catch below.
                await Task.WhenAll(tasks);
            }
            catch (System.Exception ex)
            {
                _logger.Error("Failed to logout the user:", ex);
                // The error dialog is shown without undoing steps that already completed, such as
                // the progress screen or the begin message.
                _messageDialogService.ShowErrorMessage(Strings.LogOutFailure);
            }
        }
    }
}
