/*
 * Receives gRPC calls from the core process and turns each one into UI-side work. Most methods
 * publish a completion message on the UI thread through the event aggregator. Error text goes to
 * the error message service, and locker fix results go to the checksum fix manager. The class
 * keeps no state beyond the three injected services.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;

namespace EvriLix.Services.Communication
{
    /// <summary>
    /// Class handling message service communication between Core and UI apps using gRPC protocol.
    /// </summary>
    [InstantiateSingle]
    public class MessageGrpcService : IMessageGrpcService
    {
        private readonly IErrorMessageService _errorMessageService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerChecksumFixManager _lockerChecksumFixManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageGrpcService"/> class.
        /// </summary>
        /// <param name="errorMessageService">Error message service.</param>
        /// <param name="eventAggregator">Manages events between viewModels.</param>
        /// <param name="lockerChecksumFixManager">Locker checksum fix manager.</param>
        public MessageGrpcService(
            IErrorMessageService errorMessageService,
            IEventAggregator eventAggregator,
            ILockerChecksumFixManager lockerChecksumFixManager)
        {
            _lockerChecksumFixManager = lockerChecksumFixManager;
            _eventAggregator = eventAggregator;
            _errorMessageService = errorMessageService;
        }

        public void ShowErrorMessage(string message)
        {
            _errorMessageService.ShowErrorMessage(message);
        }

        public async Task SendLockerDeleteFinishedMessage()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new LockerDeletionFinished());
        }

        /// <summary>
        /// Returns the manager's task directly instead of awaiting it, so its completion and any
        /// exception pass to the gRPC caller unchanged.
        /// </summary>
        public Task SendLockerFixFinishedMessage(Guid lockerId, bool success)
        {
            return _lockerChecksumFixManager.HandleLockerFixCompletion(lockerId, success);
        }

        public async Task SendFilesRestoredMessage(bool success, Guid[] failedFilesIds)
        {
            // Publishes RestoreItemsFinished carrying only the success flag and completes once the
            // UI-thread publish has finished.
            await _eventAggregator.PublishOnUIThreadAsync(new RestoreItemsFinished { Success = success });
        }

        public async Task SendFilesHardDeletedMessage(bool success, Guid[] failedFilesIds)
        {
            await _eventAggregator.PublishOnUIThreadAsync(new HardDeleteItemsFinished { Success = success });
        }
    }
}
