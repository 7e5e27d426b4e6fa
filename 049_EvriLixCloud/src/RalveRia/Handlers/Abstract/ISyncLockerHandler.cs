/*
 * Contract for syncing a locker's contents. Progress arrives as RalveRiaLockerSyncStatusReportUnit
 * values through the callback, and a separate FilesBatchSyncCompleted event lets listeners react
 * to finished batches. Subscribers must attach before the sync to catch its batches.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    public interface ISyncLockerHandler
    {
        event EventHandler FilesBatchSyncCompleted;

        Task<RalveRiaSyncResult> SyncLockerContents(
            Locker locker,
            Action<RalveRiaLockerSyncStatusReportUnit> progressCallback);
    }
}
