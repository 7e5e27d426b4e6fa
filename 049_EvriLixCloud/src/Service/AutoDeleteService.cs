/*
 * Finds soft-deleted files older than the current user's trash retention period and publishes one
 * hard-delete request event for them through MediatR. The check ends early if the user or the
 * period is missing, if the period is zero, or if no file has expired. Otherwise every expired
 * file becomes a request that carries the given parent id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediatR;
using EvriLix.Cloud.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.UserSession;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Cloud;

namespace EvriLix.Cloud.Service {
    public class AutoDeleteService : IAutoDeleteService {
        readonly ICurrentUser _currentUser;
        readonly IMediator _mediator;

        public AutoDeleteService(ICurrentUser currentUser, IMediator mediator) {
            _mediator = mediator;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Will hard delete any files provided that are older than the TrashBinRetentionPeriod setting
        /// </summary>
        /// <param name="softDeletedFiles">Soft deleted files to be checked</param>
        /// <param name="parentId">Parent id of files to be deleted</param>
        public void CheckForAutoDeletion(RalveRiaTreeMetadataNodeInfo[] softDeletedFiles, Guid parentId) {
            var trashBinRetentionPeriodInDays = _currentUser.User?.TrashBinRetentionPeriod;

            // 0 means never delete files
            if (!trashBinRetentionPeriodInDays.HasValue || trashBinRetentionPeriodInDays.Value == 0) {
                return;
            }

            var nodesToDelete = new List<RalveRiaTreeMetadataNodeInfo>();

            // The cut-off uses local time. With a 30-day period, a file deleted 31 days ago falls
            // before the cut-off and is chosen. One deleted exactly 30 days ago is kept, because
            // the test below is strict.
            var cutOffDate = DateTime.Now - TimeSpan.FromDays(trashBinRetentionPeriodInDays.Value);

            foreach (var softDeletedFile in softDeletedFiles) {
                if (softDeletedFile.DeletionDate < cutOffDate) {
                    nodesToDelete.Add(softDeletedFile);
                }
            }

            if (!nodesToDelete.Any()) {
                return;
            }

            var hardDeleteRequired = new FilesHardDeleteRequired {
                NotifyUser = false,
                FilesToHardDelete = nodesToDelete.SelectToArray(x => new HardDeleteFilesRequest {
                    FileId = x.Id,
                    ParentId = parentId
                })
            };

            _mediator.Publish(hardDeleteRequired);
        }
    }
}
