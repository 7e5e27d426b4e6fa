/*
 * Records local-side locker lifecycle events on two channels: a FireEvent call under the Local
 * analytics category, and a call into the injected locker-management events service that carries a
 * status, a trigger and a locker. Every method does its work synchronously and returns an already
 * completed Task. Where a method takes a Locker, any FireEvent call comes first, and a null locker
 * skips only the second channel, so the Local event is still recorded. The create paths take no
 * Locker and pass MooseHelper.GetHardcodedLocker() instead.
 */
using System.Threading.Tasks;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.LockerManagement;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.Topics.FileSystem.Local;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Analytics.Services.FileSystem.Local
{
    public class LocalLockerEventsService : ILocalLockerEventsService
    {
        /// <summary>
        /// Receives the second-channel events. Create, delete and open calls go here, while
        /// convert, remove, rename, view mode, search and mount failure events use FireEvent only.
        /// </summary>
        private readonly IMooseLockerManagementEventsService _mooseLockerManagementEventsService;

        public LocalLockerEventsService(IMooseLockerManagementEventsService mooseLockerManagementEventsService)
        {
            _mooseLockerManagementEventsService = mooseLockerManagementEventsService;
        }

        public Task ConvertToCloudLockerSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.ConvertLocalToCloudSuccess);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fires only for a local locker whose fail reason is Unknown; a cloud locker or any other
        /// reason sends nothing.
        /// </summary>
        public Task LockerMountFailure(bool isCloudLocker, ContainerAccessFailReason failReason)
        {
            if (!isCloudLocker && failReason == ContainerAccessFailReason.Unknown)
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.MountLockerFailure);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The app and user variants differ only in the flag they hand to CreateLockerFailure,
        /// which MooseHelper.GetFailureEventStatus turns into the status sent on the second
        /// channel.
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
        /// Sends the caller's label with the Local failure event, then a create event with the
        /// Click trigger and the helper's locker, because no Locker is passed in.
        /// </summary>
        private void CreateLockerFailure(string label, bool isAppStatus)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.CreateLockerFailure, label);
            _mooseLockerManagementEventsService.CreateLocker(
                MooseHelper.GetFailureEventStatus(isAppStatus),
                DalnerioEventTrigger.Click,
                MooseHelper.GetHardcodedLocker());
        }

        public Task CreateLockerAttempt(LockerSource lockerSource)
        {
            // The label is the locker source's display name, so attempt and success events for the
            // same source carry the same label.
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.CreateLockerAttempt, lockerSource.ToDisplayName());
            _mooseLockerManagementEventsService.CreateLocker(
                DalnerioEventStatus.Attempt,
                DalnerioEventTrigger.Click,
                MooseHelper.GetHardcodedLocker());
            return Task.CompletedTask;
        }

        public Task CreateLockerSuccess(LockerSource lockerSource, Locker locker)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.CreateLockerSuccess, lockerSource.ToDisplayName());
            // The Local success event above has already fired; a null locker only suppresses the
            // second-channel event, whose payload needs the real locker.
            if (locker is null)
            {
                return Task.CompletedTask;
            }
            _mooseLockerManagementEventsService.CreateLocker(
                DalnerioEventStatus.Success,
                DalnerioEventTrigger.Click,
                locker);
            return Task.CompletedTask;
        }

        public Task DeleteLockerSuccess(Locker locker)
        {
            // This fires before the null check, so a delete with no locker is still counted on the
            // FireEvent channel.
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.DeleteLockerSuccess);
            if (locker is null)
            {
                return Task.CompletedTask;
            }
            _mooseLockerManagementEventsService.DeleteLocker(
                DalnerioEventStatus.Success,
                DalnerioEventTrigger.Click,
                locker);
            return Task.CompletedTask;
        }

        public Task RemoveLockerSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.RemoveLockerSuccess);
            return Task.CompletedTask;
        }

        public Task RenameLockerSuccess()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.RenameLockerSuccess);
            return Task.CompletedTask;
        }

        public Task ViewModeSelection(FileExplorerViewMode viewEnum)
        {
            // The view mode goes through ToLowerFirstChar to form the label.
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.ViewModeSelection, viewEnum.ToLowerFirstChar());
            return Task.CompletedTask;
        }

        public Task OpenLockerSuccess(Locker locker, LockerSource loadSource)
        {
            // Opening during a local container conversion is left out of the Local open-success
            // count, but a non-null locker still produces the second-channel event below.
            if (loadSource != LockerSource.LocalContainerConvert)
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.OpenLockerSuccess);
            }

            if (locker is null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.OpenLocker(
                DalnerioEventStatus.Success,
                MooseHelper.GetEventTriggerForOpenLockerEvent(loadSource),
                locker);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike OpenLockerSuccess, there is no FireEvent call here, so a null locker means
        /// nothing is recorded.
        /// </summary>
        public Task OpenLockerAppFailure(Locker locker, LockerSource loadSource)
        {
            if (locker is null)
            {
                return Task.CompletedTask;
            }
            _mooseLockerManagementEventsService.OpenLocker(
                DalnerioEventStatus.Failure,
                MooseHelper.GetEventTriggerForOpenLockerEvent(loadSource),
                locker);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same shape as OpenLockerAppFailure, with the Attempt status.
        /// </summary>
        public Task OpenLockerAttempt(Locker locker, LockerSource loadSource)
        {
            if (locker is null)
            {
                return Task.CompletedTask;
            }

            _mooseLockerManagementEventsService.OpenLocker(
                DalnerioEventStatus.Attempt,
                MooseHelper.GetEventTriggerForOpenLockerEvent(loadSource),
                locker);

            return Task.CompletedTask;
        }

        public Task ConvertToCloudLockerIntent()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.ConvertLocalToCloudIntent);
            return Task.CompletedTask;
        }

        public Task DeleteLockerAttempt(Locker locker)
        {
            // This fires before the null check, as in DeleteLockerSuccess.
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.DeleteLockerAttempt);
            if (locker is null)
            {
                return Task.CompletedTask;
            }
            _mooseLockerManagementEventsService.DeleteLocker(
                DalnerioEventStatus.Attempt,
                DalnerioEventTrigger.Click,
                locker);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Second channel only, with the Failure status and the Click trigger; a null locker
        /// records nothing.
        /// </summary>
        public Task DeleteLockerAppFailure(Locker locker)
        {
            if (locker is null)
            {
                return Task.CompletedTask;
            }
            _mooseLockerManagementEventsService.DeleteLocker(
                DalnerioEventStatus.Failure,
                DalnerioEventTrigger.Click,
                locker);
            return Task.CompletedTask;
        }

        public Task SearchAction()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Local, AnalyticsAction.FileListSearchAction);
            return Task.CompletedTask;
        }
    }
}
