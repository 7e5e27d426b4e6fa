#region Using Directives

using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Communication.Models;
using EvriLix.Cloud.Enums;
using EvriLix.Cloud.Queue.Interfaces;
using EvriLix.Data.Tray.Events;
using EvriLix.Core.Messages;
// The copy that 055's LockerV2MigrationService publishes.
using QueueMigrateLegacyLocker = EvriLix.Core.Messages.QueueMigrateLegacyLocker;

#endregion

namespace EvriLix.Cloud.Service
{
	// Interprets app events into queue events(callbacks).

	public class CloudQueueHandler : INotificationHandler<QueueDeleteFiles>, INotificationHandler<QueueMigrateLegacyLocker>,
		INotificationHandler<QueueConvertLocker>, INotificationHandler<QueueCreateCloudLocker>
	{
		#region Fields

		private readonly ICloudQueueService _cloudQueueService;
		#endregion

		#region Constructors

		public CloudQueueHandler(ICloudQueueService cloudQueueService)
		{
			_cloudQueueService = cloudQueueService;
		}
		#endregion

		#region Methods

		public async Task Handle(QueueDeleteFiles notification, CancellationToken cancellationToken)
		{
			// The notification's vault and file list are passed on unchanged; this handler does no
			// checks of its own.
			await _cloudQueueService.AddEventWithFiles(EventEnum.Delete, notification.Locker, notification.Files);
		}

		public async Task Handle(QueueMigrateLegacyLocker notification, CancellationToken cancellationToken)
		{
			// Migration carries no file list, so null is passed, and the notification's callback
			// is handed to the queue service.
			await _cloudQueueService.AddMigrationEvent(EventEnum.MigrateLegacyLocker, notification.Locker, null, notification.Callback);
		}

		public async Task Handle(QueueConvertLocker notification, CancellationToken cancellationToken)
		{
			// The queue's run service reports the event's outcome through the callback.
			await _cloudQueueService.AddEventWithCallback(EventEnum.Convert, notification.Locker, notification.Callback);
		}

		public async Task Handle(QueueCreateCloudLocker notification, CancellationToken cancellationToken)
		{
			// The cloud copy is created before the locker's queued sync, which has a lower priority.
			await _cloudQueueService.AddEventWithCallback(EventEnum.Create, notification.Locker, notification.Callback);
		}
		#endregion
	}
}
