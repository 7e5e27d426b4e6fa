/*
 * Turns tray requests about cloud lockers into MediatR notifications, so the sync, onload,
 * offload, rename, quota and checksum work happens in the handlers that subscribe to them. Methods
 * that take files first look the locker up in the tray locker manager and return silently when it
 * is unknown. They then convert each SimplifiedNLCloudFile with the data converter before
 * publishing. GetOffloadedItems alone reads data directly: for a known cloud locker it fetches the
 * locker content and pushes it to the client service. When that fetch does not succeed it
 * publishes a sync request instead, and it logs and reports any exception rather than rethrowing.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Core.Extensions;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Services
{
    public class TrayCloudGrpcService : ITrayCloudGrpcService
    {
        #region Fields

        private readonly IMediator _mediator;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly INLCoreContentsService _ralveRiaContentsService;
        private readonly IClientCloudGrpcService _clientCloudGrpcService;
        private readonly IMelranexLogger _logger;
        private readonly IRalveRiaDataConverter _ralveRiaDataConverter;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        #endregion

        #region Constructors

        public TrayCloudGrpcService(IMediator mediator,
            ITrayLockerManager trayLockerManager,
            INLCoreContentsService ralveRiaContentsService,
            IClientCloudGrpcService clientCloudGrpcService,
            IRalveRiaDataConverter ralveRiaDataConverter,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            this._ralveRiaDataConverter = ralveRiaDataConverter;
            this._logger = logger;
            this._ralveRiaErrorReporter = ralveRiaErrorReporter;
            this._mediator = mediator;
            this._trayLockerManager = trayLockerManager;
            this._ralveRiaContentsService = ralveRiaContentsService;
            this._clientCloudGrpcService = clientCloudGrpcService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The Publish task is returned without awaiting, so its completion and exceptions go
        /// straight to the caller; no locker lookup is made here, and the same holds for
        /// InitializeGetQuota and QueueFixLockerChecksum.
        /// </summary>
        public Task QueueLockerSync(Guid lockerId)
        {
            return _mediator.Publish(new LockerSyncRequired(lockerId));
        }

        public async Task Onload(Guid lockerId, SimplifiedNLCloudFile[] files)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);

            if (locker == null)
            {
                return;
            }

            // fileInfos keeps the order and length of files, and the notification carries the
            // found locker's LockerId.
            var fileInfos = files.SelectToArray(_ralveRiaDataConverter.ConvertICloudFileToRalveRiaFileInfo);
            await _mediator.Publish(new FileOnloadRequired(locker.LockerId, fileInfos));
        }

        public async Task Offload(Guid lockerId, SimplifiedNLCloudFile[] files)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);

            if (locker == null)
            {
                return;
            }

            var fileInfos = files.SelectToArray(_ralveRiaDataConverter.ConvertICloudFileToRalveRiaFileInfo);

            await _mediator.Publish(new FileOffloadRequired(locker.LockerId, fileInfos));
        }

        public async Task RenameLocker(Guid lockerId, string newName)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);

            if (locker == null)
            {
                return;
            }

            // Here the lookup only gates publishing: the notification carries the caller's
            // lockerId and newName unchanged.
            await _mediator.Publish(new LockerCloudRenameRequired(lockerId, newName));
        }

        public Task InitializeGetQuota()
        {
            return _mediator.Publish(new CloudQuotaUpdateRequired());
        }

        /// <summary>
        /// Published for any id, with no check that the locker exists.
        /// </summary>
        public Task QueueFixLockerChecksum(Guid lockerId)
        {
            return _mediator.Publish(new LockerChecksumFixRequired
            {
                LockerId = lockerId
            });
        }

        public async Task QueueReadOnlyLockerRevert(Guid lockerId, SimplifiedNLCloudFile[] files)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);

            if (locker == null)
            {
                return;
            }

            var fileInfos = files.SelectToArray(_ralveRiaDataConverter.ConvertICloudFileToRalveRiaFileInfo);

            await _mediator.Publish(new ReadOnlyLockerRevertRequired(locker.LockerId, fileInfos));
        }

        public async Task GetOffloadedItems(Guid lockerId)
        {
            try
            {
                var locker = _trayLockerManager.FindLocker(lockerId);
                if (locker is not null && locker.IsCloudLocker())
                {
                    var lockerOffloadedContentResult = await _ralveRiaContentsService.GetLockerContent(locker);
                    // A null result and a result with Success false both take the else branch, so
                    // a failed content fetch becomes a sync request for the locker.
                    if (lockerOffloadedContentResult?.Success == true)
                    {
                        _clientCloudGrpcService.UpdateLockerSyncStatus(lockerId, lockerOffloadedContentResult);
                    }
                    else
                    {
                        await _mediator.Publish(new LockerSyncRequired(locker.LockerId));
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Error($"Error while getting offloaded files: `{lockerId}`.", exc);
                _ralveRiaErrorReporter.ReportError(exc);
            }
        }

        #endregion
    }
}
