/*
 * Lists the soft-deleted entries under a relative path of one locker through the unlocked native
 * instance. It converts each returned TreeMetadataNodeInfo into a RalveRiaTreeMetadataNodeInfo.
 * The native call runs on the thread pool. An error state is logged with the locker id, reported
 * under the method's name and turned into a failed result; otherwise the Files collection is
 * mapped element by element through MapTreeNodeInfo.
 */
using System.Threading.Tasks;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Extensions;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    internal class LockerListSoftDeletedFilesHandler : ILockerListSoftDeletedFilesHandler
    {
        #region Fields

        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        #endregion

        #region Constructors

        public LockerListSoftDeletedFilesHandler(INLCoreInitializer ralveRiaInitializer,
            INLCoreErrorHelper ralveRiaErrorHelper, IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter)
        {
            this._logger = logger;
            this._ralveRiaErrorReporter = ralveRiaErrorReporter;
            this._ralveRiaErrorHelper = ralveRiaErrorHelper;
            this._ralveRiaInitializer = ralveRiaInitializer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// From the locker only LockerId is used, sent to the native layer as a string;
        /// relativePath and recursive are passed through unchanged.
        /// </summary>
        public async Task<RalveRiaLockerListSoftDeletedFilesResult> LockerListSoftDeletedFiles(Locker locker, string relativePath,
            bool recursive)
        {
            if (this._ralveRiaInitializer.UnlockedInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            var treeMetadataNodeInfoList = await Task.Run(() =>
                this._ralveRiaInitializer.UnlockedInstance.LockerListSoftDeletedFiles(locker.LockerId.ToString(),
                    relativePath, recursive));

            // Failure is decided by IsErrorState rather than by a null comparison on Error, and
            // Error is read directly for the log message, the report and the error code.
            if (treeMetadataNodeInfoList.Error.IsErrorState())
            {
                this._logger.Warning($"RalveRia error while listing locker soft deleted files, locker id: {locker.LockerId}, error code: {treeMetadataNodeInfoList.Error.Code}, message: {treeMetadataNodeInfoList.Error.Message}");
                _ralveRiaErrorReporter.ReportError(treeMetadataNodeInfoList.Error, nameof(LockerListSoftDeletedFiles));
                return new RalveRiaLockerListSoftDeletedFilesResult()
                {
                    Error = this._ralveRiaErrorHelper
                        .GenerateRalveRiaError(treeMetadataNodeInfoList.Error.Code),
                    Success = false
                };
            }

            // On success only FileNodesInfos is set; Success is not assigned here and keeps the
            // result type's default.
            return new RalveRiaLockerListSoftDeletedFilesResult()
            {
                FileNodesInfos = treeMetadataNodeInfoList.Files.SelectToArray(MapTreeNodeInfo)
            };
        }

        #endregion

        #region HelperMethods

        /// <summary>
        /// Copies id, path, icon, deleted flag and size unchanged; only the native Type is
        /// translated, through CloudItemTypeHelper.GetItemType.
        /// </summary>
        private RalveRiaTreeMetadataNodeInfo MapTreeNodeInfo(TreeMetadataNodeInfo nlBridgeInfo) => new()
        {
            Id = nlBridgeInfo.Id,
            Path = nlBridgeInfo.Path,
            Icon = nlBridgeInfo.Icon,
            IsDeleted = nlBridgeInfo.IsDeleted,
            Size = nlBridgeInfo.Size,
            ItemType = CloudItemTypeHelper.GetItemType(nlBridgeInfo.Type)
        };

        #endregion
    }
}
