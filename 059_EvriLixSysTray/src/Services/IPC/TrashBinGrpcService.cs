/*
 * Turns trash-bin IPC calls into MediatR notifications: restore requests become
 * FileRestoreRequired and hard-delete requests become FilesHardDeleteRequired. The returned task
 * is the one from Publish, so the caller waits for the handlers.
 */
using System.Threading.Tasks;

using MediatR;
using Melranex.Communication.Ipc.Annotations;

using EvriLix.Core.Contracts;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Cloud;

namespace EvriLix.SysTray.Services.IPC {
    public class TrashBinGrpcService : IGrpcService<ITrashBinGrpcService>, ITrashBinGrpcService {
        private readonly IMediator _mediator;

        public TrashBinGrpcService(IMediator mediator) {
            _mediator = mediator;
        }

        public Task RestoreFiles(RestoreFilesRequest[] restoreRequests) {
            return _mediator.Publish(new FileRestoreRequired {
                FilesToRestore = restoreRequests,
            });
        }

        public Task HardDeleteFiles(HardDeleteFilesRequest[] hardDeleteRequests) {
            // Hard deletions requested over IPC always set NotifyUser for the handlers.
            return _mediator.Publish(new FilesHardDeleteRequired {
                FilesToHardDelete = hardDeleteRequests,
                NotifyUser = true,
            });
        }
    }
}
