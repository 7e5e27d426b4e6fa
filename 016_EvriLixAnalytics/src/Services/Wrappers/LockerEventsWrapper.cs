/*
 * Routes locker events from one entry point to either the cloud or the local events service. The
 * target is chosen by a bool flag, by the category GetAnalyticsCategory derives from a Locker, or
 * by the category it derives from a locker path string. A null locker, or a null, empty or
 * whitespace path, returns before any service is called, so neither channel records anything. The
 * category switches handle only Local and Cloud and have no default, so any other category is
 * dropped without notice. Each call is awaited, so an exception from the chosen service reaches
 * the caller.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.AutoFac.Annotations;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Core.Topics.FileSystem.Local;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Analytics.Services.Wrappers
{
    /// <summary>
    /// Registered as a single shared instance. It keeps no mutable state of its own, only the two
    /// readonly services set in the constructor.
    /// </summary>
    [GrpcService(RegisterType.Singleton, RegisterWith.BakgroundWrappers)]
    public class LockerEventsWrapper : ILockerEventsWrapper
    {
        /// <summary>
        /// Each method calls exactly one of these two services per invocation, or neither when it
        /// returns early or the category matches no case.
        /// </summary>
        private readonly ICloudLockerEventsService _cloudLockerEventsService;
        private readonly ILocalLockerEventsService _localLockerEventsService;

        public LockerEventsWrapper(
            ICloudLockerEventsService cloudLockerEventsService,
            ILocalLockerEventsService localLockerEventsService)
        {
            _cloudLockerEventsService = cloudLockerEventsService;
            _localLockerEventsService = localLockerEventsService;
        }

        /// <summary>
        /// Routed by the caller's flag rather than by a locker's category, so no null check is
        /// needed.
        /// </summary>
        public async Task SendViewModeSelectionToAnalytics(bool isCloudLocker, FileExplorerViewMode viewEnum)
        {
            if (isCloudLocker)
            {
                await _cloudLockerEventsService.ViewModeSelection(viewEnum);
            }
            else
            {
                await _localLockerEventsService.ViewModeSelection(viewEnum);
            }
        }

        public async Task SendLockerDeleteSuccessToAnalytics(Locker locker)
        {
            // Returning here means the local service's own FireEvent, which it sends even for a
            // null locker, never runs on this path.
            if (locker is null)
            {
                return;
            }
            // The category comes from the locker itself. For example, a locker whose category is
            // Cloud reaches only the cloud service, and the local service sees nothing.
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.DeleteLockerSuccess(locker);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.DeleteLockerSuccess(locker);
                        break;
                    }
            }
        }

        /// <summary>
        /// The locker is used only to pick the category; neither service's remove method takes it.
        /// </summary>
        public async Task SendLockerRemoveSuccessToAnalytics(Locker locker)
        {
            if (locker is null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.RemoveLockerSuccess();
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.RemoveLockerSuccess();
                        break;
                    }
            }
        }

        /// <summary>
        /// As with remove, the locker decides the target and is then dropped.
        /// </summary>
        public async Task SendLockerRenameSuccessToAnalytics(Locker locker)
        {
            if (locker is null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.RenameLockerSuccess();
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.RenameLockerSuccess();
                        break;
                    }
            }
        }

        /// <summary>
        /// A true flag calls the local service, whose event is filed under the Local category; a
        /// false flag calls the cloud service.
        /// </summary>
        public async Task SendConvertLockerSuccessToAnalytics(bool convertToCloud)
        {
            if (convertToCloud)
            {
                await _localLockerEventsService.ConvertToCloudLockerSuccess();
            }
            else
            {
                await _cloudLockerEventsService.ConvertToLocalLockerSuccess();
            }
        }

        /// <summary>
        /// Create attempts and failures are routed by a path string instead of a Locker.
        /// GetAnalyticsCategory on the string picks the side, and the path itself is not passed on.
        /// </summary>
        public async Task SendLockerCreateAttemptToAnalytics(string lockerPath, LockerSource lockerSource)
        {
            // IsNullOrWhiteSpace also rejects an empty or blank path, for example "  ", so no
            // attempt event is recorded for it.
            if (string.IsNullOrWhiteSpace(lockerPath))
            {
                return;
            }
            switch (lockerPath.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.CreateLockerAttempt(lockerSource);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.CreateLockerAttempt(lockerSource);
                        break;
                    }
            }
        }

        /// <summary>
        /// Routed by the locker's category. The locker and source are both forwarded, and the local
        /// service uses the source's display name as its label.
        /// </summary>
        public async Task SendLockerCreateSuccessToAnalytics(Locker locker, LockerSource lockerSource)
        {
            if (locker is null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.CreateLockerSuccess(lockerSource, locker);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.CreateLockerSuccess(lockerSource, locker);
                        break;
                    }
            }
        }

        /// <summary>
        /// The label is forwarded unchanged. On the local side it becomes the FireEvent label, and
        /// the local service passes true to its failure helper.
        /// </summary>
        public async Task SendLockerCreateAppFailureToAnalytics(string lockerPath, string label)
        {
            if (string.IsNullOrWhiteSpace(lockerPath))
            {
                return;
            }
            switch (lockerPath.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.CreateLockerAppFailure(label);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.CreateLockerAppFailure(label);
                        break;
                    }
            }
        }

        /// <summary>
        /// Same routing as the app failure, except the local side passes false instead of true to
        /// its failure helper.
        /// </summary>
        public async Task SendLockerCreateUserFailureToAnalytics(string lockerPath, string label)
        {
            if (string.IsNullOrWhiteSpace(lockerPath))
            {
                return;
            }
            switch (lockerPath.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.CreateLockerUserFailure(label);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.CreateLockerUserFailure(label);
                        break;
                    }
            }
        }

        /// <summary>
        /// Forwards the load source, which on the local side decides the trigger and whether the
        /// conversion case skips FireEvent.
        /// </summary>
        public async Task SendOpenLockerSuccessToAnalytics(Locker locker, LockerSource loadSource)
        {
            if (locker is null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.OpenLockerSuccess(locker, loadSource);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.OpenLockerSuccess(locker, loadSource);
                        break;
                    }
            }
        }

        /// <summary>
        /// Null is filtered here too, although the local attempt method would also record nothing
        /// for it.
        /// </summary>
        public async Task SendOpenLockerAttemptToAnalytics(Locker locker, LockerSource loadSource)
        {
            if (locker is null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.OpenLockerAttempt(locker, loadSource);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.OpenLockerAttempt(locker, loadSource);
                        break;
                    }
            }
        }

        /// <summary>
        /// Same routing as the open attempt, using the failure method on each side.
        /// </summary>
        public async Task SendOpenLockerAppFailureToAnalytics(Locker locker, LockerSource loadSource)
        {
            if (locker is null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.OpenLockerAppFailure(locker, loadSource);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.OpenLockerAppFailure(locker, loadSource);
                        break;
                    }
            }
        }

        /// <summary>
        /// Same direction rule as convert success: true goes to the local service, false to the
        /// cloud one.
        /// </summary>
        public async Task SendConvertLockerIntentToAnalytics(bool convertToCloud)
        {
            if (convertToCloud)
            {
                await _localLockerEventsService.ConvertToCloudLockerIntent();
            }
            else
            {
                await _cloudLockerEventsService.ConvertToLocalLockerIntent();
            }
        }

        /// <summary>
        /// Null returns here, before the local service's FireEvent, which that service would
        /// otherwise send ahead of its own null check.
        /// </summary>
        public async Task SendDeleteLockerAttemptToAnalytics(Locker locker)
        {
            if (locker is null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.DeleteLockerAttempt(locker);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.DeleteLockerAttempt(locker);
                        break;
                    }
            }
        }

        /// <summary>
        /// Routed by category like the delete attempt; locally, the failure path records nothing on
        /// FireEvent in any case.
        /// </summary>
        public async Task SendDeleteLockerAppFailureToAnalytics(Locker locker)
        {
            if (locker is null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case Core.Analytics.Enums.AnalyticsCategory.Local:
                    {
                        await _localLockerEventsService.DeleteLockerAppFailure(locker);
                        break;
                    }
                case Core.Analytics.Enums.AnalyticsCategory.Cloud:
                    {
                        await _cloudLockerEventsService.DeleteLockerAppFailure(locker);
                        break;
                    }
            }
        }

        /// <summary>
        /// Flag-routed like the view mode selection; no locker or path is involved.
        /// </summary>
        public async Task SendSearchActionToAnalytics(bool isCloudLocker)
        {
            if (isCloudLocker)
            {
                await _cloudLockerEventsService.SearchAction();
            }
            else
            {
                await _localLockerEventsService.SearchAction();
            }
        }
    }
}
