/*
 * Converts a locker between cloud and local by moving its container to a new path, reporting
 * progress and errors through the CommunicationService passed in. A local locker goes straight to
 * MoveContainerToDestination. A cloud locker is first queued for sync and then for conversion
 * through MediatR messages, and each step continues in the callback of the step before. The move
 * unmounts the source, converts the files, updates the crypto version and mounts the destination,
 * then sets the locker's cloud or local status and fires analytics. Failures at each stage are
 * logged and reported as LockerConversionFailed.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Messages;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using EvriLix.SysTray.Repositories;
using EvriLix.SysTray.Services.Communication;

namespace EvriLix.SysTray.Services
{
    [AppScope(Scope.Request, true, AppUsing.Isolated)]
    public class LockerConversionService : ILockerConversionService
    {
        private readonly ILockerConversionRepository _lockerConversionRepository;
        private readonly IMounterHelper _mounterHelper;
        private readonly IConfigurationManager _configurationManager;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMediator _mediator;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public LockerConversionService(IMounterHelper mounterHelper,
                                       ILockerConversionRepository lockerConversionRepository,
                                       IConfigurationManager configurationManager,
                                       ITrayLockerManager trayLockerManager,
                                       IMediator mediator)
        {
            _mounterHelper = mounterHelper;
            _lockerConversionRepository = lockerConversionRepository;
            _configurationManager = configurationManager;
            _trayLockerManager = trayLockerManager;
            _mediator = mediator;
        }

        public async Task ConvertLocker(Locker lockerToConvert, string destination, CommunicationService communicationService)
        {
            try
            {
                // The tray manager's copy is preferred because it carries the current sync status
                // and path; the passed locker is used only when the manager does not know its id.
                var locker = _trayLockerManager.FindLocker(lockerToConvert.LockerId);
                lockerToConvert = locker ?? lockerToConvert;

                // A locker the tray has marked NotFound stops here with an error message, before
                // any progress is reported.
                if (lockerToConvert.SyncStatus == LockerStatus.NotFound)
                {
                    communicationService.ShowErrorMessage(Strings.SelectedLockerNotFound);
                    return;
                }

                await InitializeLockerConversion(communicationService, lockerToConvert, destination);
            }
            catch (Exception ex)
            {
                // Only failures raised before the cloud path hands off to MediatR land here; work
                // done later in callbacks reports its own failures.
                _logger.Error("Locker convert failed", ex);
                communicationService.LockerConversionFailed();
            }
        }

        private void ContinueLockerConvert(Result<Locker> result,
                                           string destination,
                                           CommunicationService communicationService)
        {
            // A failed conversion from QueueConvertLocker ends the flow here, before any unmount
            // or move has happened.
            if (!result.Success)
            {
                _logger.Error("Failed to continue with locker convert " + result.Error);
                communicationService.LockerConversionFailed();
                return;
            }

            // The returned task is not awaited; MoveContainerToDestination catches and reports its
            // own exceptions.
            MoveContainerToDestination(result.Value, destination, communicationService);
        }

        private async Task MoveContainerToDestination(Locker lockerToConvert,
                                                      string destination,
                                                      CommunicationService communicationService)
        {
            try
            {
                var source = lockerToConvert.Path;
                // The direction follows the locker's current type: a cloud locker becomes local
                // and any other locker becomes cloud.
                var convertToCloud = !lockerToConvert.IsCloudLocker();

                communicationService.LockerTypeConversionProgress(new ConversionProgressRequest(Constants.LockerConvertQuaterPercent));

                // Unmounting first releases the container so its files can be converted; if it
                // fails, an exception is thrown before the path changes.
                await UnmountLocker(source, communicationService);

                // The path is switched before conversion, so UpdateCryptoVersion and the rest of
                // the flow receive the locker with the destination path; RestoreSourceLocker puts
                // it back if the conversion throws.
                lockerToConvert.Path = destination;

                try
                {
                    try
                    {
                        // The repository reports its own progress by calling
                        // LockerTypeConversionProgress directly.
                        _lockerConversionRepository.ConvertLocker(source,
                                                                  destination,
                                                                  convertToCloud,
                                                                  communicationService.LockerTypeConversionProgress);
                    }
                    catch (Exception)
                    {
                        // The files are still at the source, so the locker goes back there and is
                        // mounted again.
                        await RestoreSourceLocker(lockerToConvert, source);
                        // Rethrowing keeps the original error so the outer handlers report the
                        // failure; an UnauthorizedAccessException also shows the try-again
                        // message.
                        throw;
                    }

                    await _configurationManager.UpdateCryptoVersion(lockerToConvert);

                    // Failures from here on go straight to the handlers below without remounting
                    // the source.
                    await _mounterHelper.MountLocker(new LockerContainer(destination), false);
                }
                catch (UnauthorizedAccessException)
                {
                    // Access denial shows a message to the user, then the rethrow reaches the
                    // outer catch, which logs it and reports LockerConversionFailed.
                    communicationService.ShowErrorMessage(Strings.ConvertLockerFailedTryAgain);
                    throw;
                }

                communicationService.LockerTypeConversionProgress(new ConversionProgressRequest(Constants.LockerConvertHalfPercent));

                await FinalizeLockerConversion(convertToCloud, lockerToConvert, communicationService);
                // Analytics fire once FinalizeLockerConversion returns, which for a cloud
                // conversion need not wait for the creation callback to report success.
                SendAnalytics(convertToCloud);
            }
            catch (Exception ex)
            {
                _logger.Error("Locker convert failed", ex);
                communicationService.LockerConversionFailed();
            }
        }

        private async Task InitializeLockerConversion(CommunicationService communicationService,
                                                      Locker lockerToConvert,
                                                      string destination)
        {
            // The flag passed is the target direction: true when the locker will become a cloud
            // locker.
            communicationService.LockerTypeConversionStart(!lockerToConvert.IsCloudLocker());
            communicationService.LockerTypeConversionInitializeProgress(100);
            communicationService.LockerTypeConversionProgress(new ConversionProgressRequest(Constants.LockerConvertInitialPercent));

            if (lockerToConvert.IsCloudLocker())
            {
                // The sync request carries a callback, so the conversion continues in
                // ContinueAfterLockerFilesOnloaded whenever the sync reports back, while this
                // method returns as soon as the message is published.
                await _mediator.Publish(new QueueSyncLockerWithCallback(lockerToConvert, (result) =>
                {
                    ContinueAfterLockerFilesOnloaded(result, communicationService, destination);
                }));
            }
            else
            {
                await MoveContainerToDestination(lockerToConvert, destination, communicationService);
            }
        }

        private void ContinueAfterLockerFilesOnloaded(Result<Locker> result,
                                                      CommunicationService communicationService,
                                                      string destination)
        {
            // A failed sync ends the conversion before any file is moved.
            if (!result.Success)
            {
                _logger.Error("Failed to continue after locker files onloaded: " + result.Error);
                communicationService.LockerConversionFailed();
                return;
            }

            // The publish task is not awaited; the queued conversion's callback leads to
            // ContinueLockerConvert and then to the move.
            _mediator.Publish(new QueueConvertLocker(result.Value, (convertedResult) =>
            {
                ContinueLockerConvert(convertedResult, destination, communicationService);
            }));
        }

        private async Task FinalizeLockerConversion(bool convertToCloud,
                                                    Locker lockerToConvert,
                                                    CommunicationService communicationService)
        {
            communicationService.LockerTypeConversionProgress(new ConversionProgressRequest(Constants.LockerConvertFinalPercent));

            // After converting to cloud, the cloud record is created before the sync is queued, and
            // the conversion is reported from its callback; a locker made local is only marked
            // LocalOnly and the tray refreshed.
            if (convertToCloud)
            {
                // The creation callback decides between LockerTypeConverted and
                // LockerConversionFailed, after the final progress value has already been sent.
                await _mediator.Publish(new QueueCreateCloudLocker(lockerToConvert, created =>
                {
                    if (!created.Success)
                    {
                        _logger.Error("Failed to create the cloud locker: " + created.Error);
                        communicationService.LockerConversionFailed();
                        return;
                    }

                    communicationService.LockerTypeConverted(lockerToConvert);
                }));
                await _mediator.Publish(new LockerSyncRequired(lockerToConvert.LockerId));
                // Returning here keeps the LockerTypeConverted call at the end of the method from
                // reporting the cloud conversion a second time.
                return;
            }
            else
            {
                // Marking the locker LocalOnly and then notifying lets listeners of the tray
                // manager pick up the new status.
                _trayLockerManager.UpdateLockerSyncStatus(lockerToConvert, LockerStatus.LocalOnly);
                _trayLockerManager.NotifyLockersUpdated();
            }

            communicationService.LockerTypeConverted(lockerToConvert);
        }

        /// <summary>
        /// The category names the starting type: a local locker made cloud goes under
        /// LocalSecuredLocker, a cloud locker made local under CloudSecuredLocker.
        /// </summary>
        private static void SendAnalytics(bool convertToCloud)
        {
            var analyticsCategory = convertToCloud
                                        ? AnalyticsCategory.LocalSecuredLocker
                                        : AnalyticsCategory.CloudSecuredLocker;

            var analyticsAction = convertToCloud
                                     ? AnalyticsAction.ConvertToCloudLockerSuccess
                                     : AnalyticsAction.ConvertToLocalLockerSuccess;

            AnalyticsTriggers.FireEvent(analyticsCategory, analyticsAction);
        }

        private async Task RestoreSourceLocker(Locker lockerToConvert, string source)
        {
            // Resetting the path undoes the switch made before conversion.
            lockerToConvert.Path = source;
            try
            {
                await _mounterHelper.MountLocker(new LockerContainer(source), false);
            }
            catch (Exception ex)
            {
                // A remount failure is only logged, so the caller's rethrow still carries the
                // original conversion error.
                _logger.Error("Failed to remount: " + source, ex);
            }
        }

        private async Task UnmountLocker(string source, CommunicationService communicationService)
        {
            var unmountedSource = await _mounterHelper.ForceUnmount(source);
            if (!unmountedSource)
            {
                communicationService.ShowErrorMessage(Strings.ConvertLockerFailedTryAgain);
                // The thrown exception is caught by the outer handler in
                // MoveContainerToDestination, which logs it and reports LockerConversionFailed
                // after the message already shown here.
                throw new Exception("Failed to unmount: " + source);
            }
        }
    }
}
