/*
 * Answers tray status calls from other processes. Restart and exit both publish
 * TrayAppExitRequested and differ only in its Restart flag. IsSyncInProgress reads the cloud
 * queue's running flag at call time and wraps it in a completed task.
 */
using System.Threading.Tasks;

using MediatR;
using Melranex.Communication.Ipc.Annotations;

using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Cloud;
using EvriLix.Cloud.Queue.Interfaces;
using EvriLix.Data.Tray.Events;

namespace EvriLix.SysTray.Services.IPC {
    public class TrayAppStatusGrpcService : IGrpcService<ITrayAppStatusGrpcService>, ITrayAppStatusGrpcService {
        private readonly IMediator _mediator;
        private readonly ICloudQueueService _cloudQueueService;

        public TrayAppStatusGrpcService(IMediator mediator, ICloudQueueService cloudQueueService) {
            _cloudQueueService = cloudQueueService;
            _mediator = mediator;
        }

        public Task RequestRestart() {
            return _mediator.Publish(new TrayAppExitRequested { Restart = true });
        }

        public Task<bool> IsSyncInProgress() {
            // A running queue is reported as a sync in progress.
            return Task.FromResult(_cloudQueueService.IsQueueRunning);
        }

        public Task ExitApp() {
            return _mediator.Publish(new TrayAppExitRequested { Restart = false });
        }
    }
}
