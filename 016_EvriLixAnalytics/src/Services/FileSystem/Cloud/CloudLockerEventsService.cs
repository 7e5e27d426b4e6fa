/*
 * Turns file-system and locker notifications that arrive as gRPC calls into analytics events, and
 * every method finishes synchronously by returning Task.CompletedTask. Most methods fire a generic
 * FileSystem event through AnalyticsTriggers. The locker create, delete and open methods also
 * report to the injected locker-management events service, passing a status (Attempt, Success or
 * Failure), a trigger and a locker. Where a Locker argument is null, that report is skipped, but
 * any generic event in the same method still fires. Create attempts and failures receive no
 * Locker, so they pass MooseHelper.GetHardcodedLocker() instead.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.LockerManagement;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Analytics.Services.FileSystem.Cloud
{
    [GrpcService]
    public class CloudLockerEventsService : Core.Topics.FileSystem.Cloud.ICloudLockerEventsService
    {
        /// <summary>
        /// Sink for the locker-management reports made by the create, delete and open methods; it
        /// is set once in the constructor and never replaced.
        /// </summary>
        private readonly IMooseLockerManagementEventsService _mooseLockerManagementEventsService;

        public CloudLockerEventsService(IMooseLockerManagementEventsService mooseLockerManagementEventsService)
        {
            _mooseLockerManagementEventsService = mooseLockerManagementEventsService;
        }

        public Task ConvertToLocalLockerSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.ConvertToLocalLockerSuccess);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Fires one CloudLockerVersion event per dictionary entry, with the key as the label and
        /// the int version cast to ulong as the value. An empty dictionary fires nothing, and a
        /// null one throws from the foreach.
        /// </summary>
        public Task SendCloudLockersVersions(Dictionary<string, int> lockerVersions)
        {
            foreach (var lockerVersion in lockerVersions)
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.CloudLockerVersion, lockerVersion.Key, (ulong)lockerVersion.Value);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The app and user failure methods differ only in the flag they pass to
        /// CreateLockerFailure. That flag decides the failure status sent to the locker-management
        /// service.
        /// </summary>
        public Task CreateLockerAppFailure(string label)
        {
            CreateLockerFailure(label, true);

            return Task.CompletedTask;
        }

        public Task CreateLockerUserFailure(string label)
        {
            CreateLockerFailure(label, false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Fires the generic CreateLockerFailure event with the caller's label first. It then
        /// reports a failure whose exact status MooseHelper.GetFailureEventStatus derives from
        /// isAppStatus. The trigger is UserInterface and the locker is hardcoded, because no Locker
        /// is supplied.
        /// </summary>
        private void CreateLockerFailure(string label, bool isAppStatus)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.CreateLockerFailure, label);

            _mooseLockerManagementEventsService.CreateLocker(MooseHelper.GetFailureEventStatus(isAppStatus), DalnerioEventTrigger.UserInterface, MooseHelper.GetHardcodedLocker());
        }

        /// <summary>
        /// The attempt is reported twice: as a generic event labelled with the source's display
        /// name, and as an Attempt on the hardcoded locker.
        /// </summary>
        public Task CreateLockerAttempt(LockerSource lockerSource)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.CreateLockerAttempt, lockerSource.ToDisplayName());

            _mooseLockerManagementEventsService.CreateLocker(DalnerioEventStatus.Attempt, DalnerioEventTrigger.UserInterface, MooseHelper.GetHardcodedLocker());

            return Task.CompletedTask;
        }

        /// <summary>
        /// The generic success event always fires. The locker-management Success report needs a
        /// real locker, so it is skipped when locker is null.
        /// </summary>
        public Task CreateLockerSuccess(LockerSource lockerSource, Locker locker)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.CreateLockerSuccess, lockerSource.ToDisplayName());

            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.CreateLocker(DalnerioEventStatus.Success, DalnerioEventTrigger.UserInterface, locker);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same pattern as CreateLockerSuccess: the generic event fires unconditionally, and the
        /// Success report is sent only for a non-null locker.
        /// </summary>
        public Task DeleteLockerSuccess(Locker locker)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.DeleteLockerSuccess);

            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.DeleteLocker(DalnerioEventStatus.Success, DalnerioEventTrigger.UserInterface, locker);

            return Task.CompletedTask;
        }

        public Task RemoveLockerSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.RemoveLockerSuccess);

            return Task.CompletedTask;
        }

        public Task RenameLockerSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.RenameLockerSuccess);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The view mode is turned into the event label with ToLowerFirstChar.
        /// </summary>
        public Task ViewModeSelection(FileExplorerViewMode viewEnum)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.ViewModeSelection, viewEnum.ToLowerFirstChar());

            return Task.CompletedTask;
        }

        /// <summary>
        /// The generic event is suppressed when the source is ActiveLocker, but the
        /// locker-management Success report is not. For example, loadSource ActiveLocker with a
        /// non-null locker sends only the Success report, its trigger chosen by
        /// GetEventTriggerForOpenLockerEvent.
        /// </summary>
        public Task OpenLockerSuccess(Locker locker, LockerSource loadSource)
        {
            if (loadSource != LockerSource.ActiveLocker)
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.OpenLockerSuccess);
            }

            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.OpenLocker(DalnerioEventStatus.Success, MooseHelper.GetEventTriggerForOpenLockerEvent(loadSource), locker);

            return Task.CompletedTask;
        }

        /// <summary>
        /// No generic event is fired here. The Failure report is sent only for a non-null locker,
        /// with the trigger derived from loadSource.
        /// </summary>
        public Task OpenLockerAppFailure(Locker locker, LockerSource loadSource)
        {
            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.OpenLocker(DalnerioEventStatus.Failure, MooseHelper.GetEventTriggerForOpenLockerEvent(loadSource), locker);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Like OpenLockerAppFailure but with status Attempt, so a null locker produces no event at
        /// all.
        /// </summary>
        public Task OpenLockerAttempt(Locker locker, LockerSource loadSource)
        {
            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.OpenLocker(DalnerioEventStatus.Attempt, MooseHelper.GetEventTriggerForOpenLockerEvent(loadSource), locker);

            return Task.CompletedTask;
        }

        public Task ConvertToLocalLockerIntent()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.ConvertToLocalLockerIntent);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The generic attempt event fires first, even for a null locker. The Attempt report
        /// follows only when locker is non-null.
        /// </summary>
        public Task DeleteLockerAttempt(Locker locker)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.DeleteLockerAttempt);

            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.DeleteLocker(DalnerioEventStatus.Attempt, DalnerioEventTrigger.UserInterface, locker);

            return Task.CompletedTask;
        }

        /// <summary>
        /// No generic event is fired here; only a non-null locker produces a Failure report with
        /// the UserInterface trigger.
        /// </summary>
        public Task DeleteLockerAppFailure(Locker locker)
        {
            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.DeleteLocker(DalnerioEventStatus.Failure, DalnerioEventTrigger.UserInterface, locker);

            return Task.CompletedTask;
        }

        public Task SearchAction()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.SearchAction);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Both sync-setting methods fire the same ChangeSyncSettings action with custom dimension
        /// Dimension5. Only the label differs.
        /// </summary>
        public Task ChangeSyncSettingsToCloudOnly()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.ChangeSyncSettings, AnalyticsLabel.ChangeSyncSettingsCloudOnly, AnalyticsCustomDim.Dimension5);
            return Task.CompletedTask;
        }

        public Task ChangeSyncSettingsToCloudAndLocally()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.ChangeSyncSettings, AnalyticsLabel.ChangeSyncSettingCloudLocally, AnalyticsCustomDim.Dimension5);
            return Task.CompletedTask;
        }
    }
}
