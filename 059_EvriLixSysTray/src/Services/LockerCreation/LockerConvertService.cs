/*
 * Turns an existing folder into a new local or cloud locker by creating the locker, mounting it,
 * importing the source folder into the mounted decrypted path, and then, for cloud lockers,
 * requesting a sync. When the user's locker operation option is Move, the source folder is deleted
 * after a successful import. Progress for the whole conversion is reported under one operation id
 * from the encrypting start to completion. The finally block ties cleanup to shared flags: it
 * unmounts only when a decrypted path was set, deletes the locker folder only when a failure was
 * marked, and reports completion on every exit from the try.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Services.FileOperation;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Analytics;
using EvriLix.Core.Settings;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.LockerCreation
{
    public class LockerConvertService : IGrpcService<ILockerConvertService>, ILockerConvertService
    {
        /// <summary>
        /// Progress is reported as a fraction of 100: 0 of 100 just before the import and 100 of
        /// 100 after it, with no intermediate steps sent from this class.
        /// </summary>
        private const int PROGRESS_START = 0;
        private const int PROGRESS_MAX_VALUE = 100;

        private readonly IMounterHelper _mounterHelper;
        private readonly IFileOperationService _fileOperationService;
        private readonly ILockerCreateService _lockerCreateService;
        private readonly IFileSystemOperationProgressHandler _progressHandler;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IMediator _mediator;
        private readonly ILockerManager _lockerManager;
        private readonly IFileSystemManager _fileSystemManager;

        public LockerConvertService(
            IMounterHelper mounterHelper,
            IFileOperationService fileOperationService,
            ILockerCreateService lockerCreateService,
            IFileSystemOperationProgressHandler progressHandler,
            IUserSettingsManager userSettingsManager,
            IMediator mediator,
            ILockerManager lockerManager,
            IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
            _lockerManager = lockerManager;
            _mediator = mediator;
            _mounterHelper = mounterHelper;
            _fileOperationService = fileOperationService;
            _lockerCreateService = lockerCreateService;
            _progressHandler = progressHandler;
            _userSettingsManager = userSettingsManager;
        }

        public async Task<Result<LockerCreateResult>> ConvertFolderToLocker(
            string sourceFolderPath,
            string lockerFolderPath,
            ConvertToLockerType type)
        {
            var operationId = Guid.NewGuid();
            await _progressHandler.OperationStarted(
                operationId,
                ProgressOperationType.Encrypting);

            // Both variables are read by the finally block, so they must be declared outside the
            // try; creationResult decides whether to unmount and isCreationFailed decides whether
            // to remove the locker folder.
            LockerCreateResult creationResult = null;
            bool isCreationFailed = false;

            try
            {
                var result = await CreateLocker(lockerFolderPath, type);

                if (!result.Success)
                {
                    isCreationFailed = true;
                    // The error text falls back to the description of the numeric ErrorCode when
                    // Error is null; throwing here lands in the general catch, which wraps it in
                    // Strings.FailedCreateLocker and lets the finally remove any locker folder
                    // left behind.
                    throw new Exception(result.Error ?? ((ErrorCode)result.ErrorCode).ToDescription());
                }

                creationResult = result.Value;

                var mountedLockerDecryptedPath = await _mounterHelper.MountLocker(creationResult.Path);

                await Task.Delay(1000);

                // A null mount result ends the conversion as a success without importing anything;
                // DecryptedPath stays null and isCreationFailed stays false, so the finally
                // neither unmounts nor deletes the new locker.
                if (mountedLockerDecryptedPath == null)
                {
                    return Result.Ok(creationResult);
                }

                // Setting DecryptedPath is what makes the finally unmount the locker on every
                // later exit, whether success, failure or cancellation.
                creationResult.DecryptedPath = mountedLockerDecryptedPath;

                // The source path is wrapped as a root Folder with no parent so it can be passed
                // as the single item to import and later to the delete call.
                var sourceFolder = Folder.Create(sourceFolderPath, parent: null);

                var progressUpdated = await _progressHandler.OperationProgressUpdated(
                operationId,
                PROGRESS_START,
                PROGRESS_MAX_VALUE);

                // A Cancelled answer aborts before any file is imported; the
                // OperationCanceledException catch turns it into a CancelledLockerCreation
                // message, and the finally unmounts and deletes the new locker folder.
                if (progressUpdated == ProgressUpdateResult.Cancelled)
                {
                    throw new OperationCanceledException();
                }

                var operationResult =
                    await _fileOperationService.ImportFiles(
                        new [] { sourceFolder },
                        creationResult.DecryptedPath,
                        deleteSourceFiles: false,
                        actionType: FileActionType.Convert);

                // An import failure that carries an exception is rethrown so its message reaches
                // the FailedCreateLocker text and the cleanup path.
                if (!operationResult.Success &&
                    operationResult.Exception != null)
                {
                    throw operationResult.Exception;
                }

                // An import failure without an exception returns a failure with an empty message
                // and leaves isCreationFailed false, so the finally unmounts but keeps the locker
                // folder.
                if (!operationResult.Success)
                {
                    return Result.Fail<LockerCreateResult>(string.Empty);
                }

                await HandleLockerSync(type, creationResult);


                // The source is removed only after the import succeeded and the sync request was
                // made, and only when the user setting is Move; with Copy the source folder is
                // left as it was.
                if (_userSettingsManager.GetLockerOperationOption() == CopyOrMoveEnum.Move)
                {
                     _fileSystemManager.Delete( sourceFolder, true).ExecuteAsync();
                }

                await _progressHandler.OperationProgressUpdated(
                    operationId,
                    PROGRESS_MAX_VALUE,
                    PROGRESS_MAX_VALUE);

                return Result.Ok(creationResult);
            }
            catch (OperationCanceledException cancelEx)
            {
                isCreationFailed = true;
                return Result.Fail<LockerCreateResult>(
                          $"{string.Format(Strings.CancelledLockerCreation, cancelEx.Message)}");
            }
            catch (Exception busEx)
            {
                isCreationFailed = true;
                return Result.Fail<LockerCreateResult>(
                           $"{string.Format(Strings.FailedCreateLocker, busEx.Message)}");
            }
            finally
            {
                // Unmounting uses the locker's Path, not the decrypted path; the check on
                // DecryptedPath only signals that a mount happened.
                if (creationResult?.DecryptedPath != null)
                {
                    await _mounterHelper.Unmount(creationResult.Path);
                }

                // The folder removed is the lockerFolderPath argument as given by the caller.
                if (isCreationFailed && IO.DirectoryExists(lockerFolderPath))
                {
                    IO.DeleteDirectory(lockerFolderPath);
                }

                await _progressHandler.OperationCompleted(
                    operationId,
                    new FileSystemOperationResult(operationId));
            }
        }

        /// <summary>
        /// Only cloud conversions request a sync, and only when the locker manager can find the new
        /// locker by its path; otherwise nothing is published and no error is raised.
        /// </summary>
        private async Task HandleLockerSync(ConvertToLockerType type, LockerCreateResult creationResult)
        {
            if (type != ConvertToLockerType.Cloud)
            {
                return;
            }

            var locker = _lockerManager.FindLocker(creationResult.Path);

            if (locker == null)
            {
                return;
            }

            await _mediator.Publish(new LockerSyncRequired(locker.LockerId));
        }

        /// <summary>
        /// Any ConvertToLockerType value other than Local or Cloud throws here; since the call sits
        /// inside the caller's try, it becomes a FailedCreateLocker result rather than escaping.
        /// </summary>
        private Task<Result<LockerCreateResult>> CreateLocker(
            string lockerFolderPath,
            ConvertToLockerType type)
        {
            switch (type)
            {
                case ConvertToLockerType.Local:
                    return CreateLocalLocker(lockerFolderPath);

                case ConvertToLockerType.Cloud:
                    return CreateCloudLocker(lockerFolderPath);

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private Task<Result<LockerCreateResult>> CreateLocalLocker(
            string lockerFolderPath)
        {
            return _lockerCreateService.CreateLocalLocker(lockerFolderPath);
        }

        /// <summary>
        /// The cloud locker is created from a name alone, the one
        /// LockerContainerPath.GetUnextendedName derives from the folder path; the folder path
        /// itself is not passed to the create service.
        /// </summary>
        private async Task<Result<LockerCreateResult>> CreateCloudLocker(
            string lockerFolderPath)
        {
            var lockerName = LockerContainerPath.GetUnextendedName(lockerFolderPath);

            return await _lockerCreateService.CreateCloudLocker(lockerName);
        }
    }
}
