/*
 * Routes file and folder analytics events to either a local or a cloud event service, depending on
 * the kind of locker involved. Most methods take a Locker: they return at once when it is null,
 * read its category with GetAnalyticsCategory, and await the same-named call on the local service
 * for Local or the cloud service for Cloud. Any other category is dropped. The button-click
 * methods and the export-success method take an isCloudLocker flag instead, so they always send
 * exactly one event. The two injected services are the only state; they are set once in the
 * constructor and only read afterwards.
 */
using System.Threading.Tasks;

using Melranex.Communication.Ipc.Annotations;

using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Core.Topics.FileSystem.Local;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Lockers;

namespace EvriLix.Analytics.Services.Wrappers
{
    /// <summary>
    /// Every routed event has a counterpart with the same name and arguments on both services, and
    /// the wrapper adds no data of its own. A new event therefore needs both service calls and the
    /// same null guard and category switch as its neighbours.
    /// </summary>
    public class FileEventsWrapper : IFileEventsWrapper, IGrpcService<IFileEventsWrapper>
    {
        /// <summary>
        /// Receives events for lockers whose category is Local, and flag-based calls where
        /// isCloudLocker is false.
        /// </summary>
        private readonly IFileEventsService _fileEventsService;
        /// <summary>
        /// Receives events for lockers whose category is Cloud, and flag-based calls where
        /// isCloudLocker is true.
        /// </summary>
        private readonly ICloudFileEventsService _cloudFileEventsService;

        /// <summary>
        /// The services are stored without null checks, so a missing service only shows up as an
        /// exception when an event is first routed to it.
        /// </summary>
        public FileEventsWrapper(
            IFileEventsService fileEventsService,
            ICloudFileEventsService cloudFileEventsService
        )
        {
            _fileEventsService = fileEventsService;
            _cloudFileEventsService = cloudFileEventsService;
        }

        /// <summary>
        /// Passes fileActionType through unchanged, so the same attempt method serves every add
        /// action the caller distinguishes by that value.
        /// </summary>
        public async Task SendAddFileAttemptToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem,
            FileActionType fileActionType
        )
        {
            // A null locker sends nothing, and the returned task still completes normally, so
            // callers cannot tell a skipped event from a sent one.
            if (locker == null)
            {
                return;
            }
            // The category decides the target service; for example, a locker reporting Cloud sends
            // the attempt only to the cloud service, never to both.
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.AddFileAttempt(locker, analyticsFileSystem, fileActionType);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.AddFileAttempt(locker, analyticsFileSystem, fileActionType);
                    return;
                // Categories other than Local and Cloud fall through here and are dropped without
                // logging or error.
                default:
                    return;
            }
        }

        /// <summary>
        /// Success counterpart of the add attempt; it uses the same guard and routing, so a
        /// matching pair of calls for one locker always reaches the same service.
        /// </summary>
        public async Task SendAddFileSuccessToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem,
            FileActionType fileActionType
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.AddFileSuccess(locker, analyticsFileSystem, fileActionType);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.AddFileSuccess(locker, analyticsFileSystem, fileActionType);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Delete events carry no action type, only the locker and the file-system details.
        /// </summary>
        public async Task SendDeleteFileAttemptToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.DeleteFileAttempt(locker, analyticsFileSystem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.DeleteFileAttempt(locker, analyticsFileSystem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Success counterpart of the delete attempt, routed by the same category rules.
        /// </summary>
        public async Task SendDeleteFileSuccessToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.DeleteFileSuccess(locker, analyticsFileSystem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.DeleteFileSuccess(locker, analyticsFileSystem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// deleteSourceFiles picks the event variant: true sends the Original event and false sends
        /// the Copy event. For example, a Local locker with deleteSourceFiles false reaches
        /// ExportDecryptedCopyAttempt on the local service. customDimension is forwarded as given.
        /// </summary>
        public async Task SendExportDecryptedAttemptToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem,
            bool deleteSourceFiles,
            AnalyticsCustomDim customDimension
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    // Because deleteSourceFiles is a plain bool, exactly one of these two branches
                    // runs.
                    if (deleteSourceFiles)
                    {
                        await _fileEventsService.ExportDecryptedOriginalAttempt(locker, analyticsFileSystem, customDimension);
                    }
                    else if (!deleteSourceFiles)
                    {
                        await _fileEventsService.ExportDecryptedCopyAttempt(locker, analyticsFileSystem, customDimension);
                    }
                    // Here break has the same effect as return, because nothing follows the
                    // switch.
                    break;
                case AnalyticsCategory.Cloud:
                    // Mirrors the Local branch on the cloud service, with the same
                    // Original-versus-Copy choice.
                    if (deleteSourceFiles)
                    {
                        await _cloudFileEventsService.ExportDecryptedOriginalAttempt(locker, analyticsFileSystem, customDimension);
                    }
                    else if (!deleteSourceFiles)
                    {
                        await _cloudFileEventsService.ExportDecryptedCopyAttempt(locker, analyticsFileSystem, customDimension);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Takes a flag rather than a locker, so there is no null guard and no dropped category:
        /// each call sends one event, and neither a locker nor file-system details are passed, only
        /// customDimension. The four cases are: cloud and delete gives cloud Original, cloud only
        /// gives cloud Copy, delete only gives local Original, and neither gives local Copy.
        /// </summary>
        public async Task SendExportDecryptedSuccessToAnalytics(bool isCloudLocker,
            bool deleteSourceFiles,
            AnalyticsCustomDim customDimension
        )
        {
            if (isCloudLocker && deleteSourceFiles)
            {
                await _cloudFileEventsService.ExportDecryptedOriginalSuccess(customDimension);
            }
            else if (isCloudLocker && !deleteSourceFiles)
            {
                await _cloudFileEventsService.ExportDecryptedCopySuccess(customDimension);
            }
            else if (!isCloudLocker && deleteSourceFiles)
            {
                await _fileEventsService.ExportDecryptedOriginalSuccess(customDimension);
            }
            else
            {
                await _fileEventsService.ExportDecryptedCopySuccess(customDimension);
            }
        }

        /// <summary>
        /// Sends the per-file side of a successful export, using the same Original-versus-Copy rule
        /// as the attempt, but without a custom dimension.
        /// </summary>
        public async Task SendExportDecryptedSuccessFilesToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem,
            bool deleteSourceFiles
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    // As in the attempt method, true selects the Original event and false selects
                    // the Copy event.
                    if (deleteSourceFiles)
                    {
                        await _fileEventsService.ExportDecryptedOriginalSuccessFiles(locker, analyticsFileSystem);
                    }
                    else if (!deleteSourceFiles)
                    {
                        await _fileEventsService.ExportDecryptedCopySuccessFiles(locker, analyticsFileSystem);
                    }
                    break;
                case AnalyticsCategory.Cloud:
                    // The cloud branch makes the same choice on the cloud service.
                    if (deleteSourceFiles)
                    {
                        await _cloudFileEventsService.ExportDecryptedOriginalSuccessFiles(locker, analyticsFileSystem);
                    }
                    else if (!deleteSourceFiles)
                    {
                        await _cloudFileEventsService.ExportDecryptedCopySuccessFiles(locker, analyticsFileSystem);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Folder events carry only the locker, with no file-system or item details.
        /// </summary>
        public async Task SendCreateFolderSuccessToAnalytics(Locker locker)
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.CreateFolderSuccess(locker);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.CreateFolderSuccess(locker);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Reports an application-side failure to create a folder, routed by locker category like
        /// the attempt and success events.
        /// </summary>
        public async Task SendCreateFolderAppFailureToAnalytics(Locker locker)
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.CreateFolderAppFailure(locker);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.CreateFolderAppFailure(locker);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Attempt event for folder creation; a null locker or an unknown category sends nothing.
        /// </summary>
        public async Task SendCreateFolderAttemptToAnalytics(Locker locker)
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.CreateFolderAttempt(locker);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.CreateFolderAttempt(locker);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The open-file events take an AnalyticsFileStructureItem instead of AnalyticsFileSystem
        /// and forward it unchanged.
        /// </summary>
        public async Task SendOpenFileSuccessToAnalytics(Locker locker,
            AnalyticsFileStructureItem fileStructureItem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.OpenFileSuccess(locker, fileStructureItem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.OpenFileSuccess(locker, fileStructureItem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Attempt side of opening a file; it shares the guard and routing of the success event
        /// above.
        /// </summary>
        public async Task SendOpenFileAttemptToAnalytics(Locker locker,
            AnalyticsFileStructureItem fileStructureItem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.OpenFileAttempt(locker, fileStructureItem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.OpenFileAttempt(locker, fileStructureItem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Application-side failure when opening a file; unlike rename, no user-failure variant is
        /// routed for opening.
        /// </summary>
        public async Task SendOpenFileAppFailureToAnalytics(Locker locker,
            AnalyticsFileStructureItem fileStructureItem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.OpenFileAppFailure(locker, fileStructureItem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.OpenFileAppFailure(locker, fileStructureItem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Move events mirror the delete events: the locker and file-system details, with no action
        /// type.
        /// </summary>
        public async Task SendMoveFileAttemptToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.MoveFileAttempt(locker, analyticsFileSystem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.MoveFileAttempt(locker, analyticsFileSystem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Success side of a move, routed to the same service as the matching attempt for the same
        /// locker.
        /// </summary>
        public async Task SendMoveFileSuccessToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.MoveFileSuccess(locker, analyticsFileSystem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.MoveFileSuccess(locker, analyticsFileSystem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Copy events take the same arguments as move events, but call the copy methods on the
        /// chosen service.
        /// </summary>
        public async Task SendCopyFileAttemptToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.CopyFileAttempt(locker, analyticsFileSystem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.CopyFileAttempt(locker, analyticsFileSystem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Success side of a copy, with the same null guard and category dropping.
        /// </summary>
        public async Task SendCopyFileSuccessToAnalytics(Locker locker,
            AnalyticsFileSystem analyticsFileSystem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.CopyFileSuccess(locker, analyticsFileSystem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.CopyFileSuccess(locker, analyticsFileSystem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The button-click methods forward no arguments at all; the flag alone picks the service,
        /// and false, including the default value, goes to the local service.
        /// </summary>
        public async Task SendAddFileButtonClickToAnalytics(bool isCloudLocker)
        {
            if (isCloudLocker)
            {
                await _cloudFileEventsService.AddFileButtonClick();
            }
            else
            {
                await _fileEventsService.AddFileButtonClick();
            }
        }

        /// <summary>
        /// Despite the plural in this method's name, both services are called through their
        /// ImportFolderButtonClick method.
        /// </summary>
        public async Task SendImportFoldersButtonClickToAnalytics(bool isCloudLocker)
        {
            if (isCloudLocker)
            {
                await _cloudFileEventsService.ImportFolderButtonClick();
            }
            else
            {
                await _fileEventsService.ImportFolderButtonClick();
            }
        }

        /// <summary>
        /// Copy button click, chosen by the flag in the same way as the other clicks.
        /// </summary>
        public async Task SendCopyFileButtonClickToAnalytics(bool isCloudLocker)
        {
            if (isCloudLocker)
            {
                await _cloudFileEventsService.CopyFileButtonClick();
            }
            else
            {
                await _fileEventsService.CopyFileButtonClick();
            }
        }

        /// <summary>
        /// Move button click; like the other clicks it never skips, because there is no locker to
        /// check.
        /// </summary>
        public async Task SendMoveFileButtonClickToAnalytics(bool isCloudLocker)
        {
            if (isCloudLocker)
            {
                await _cloudFileEventsService.MoveFileButtonClick();
            }
            else
            {
                await _fileEventsService.MoveFileButtonClick();
            }
        }

        /// <summary>
        /// Rename has four routed outcomes: attempt, app failure, user failure and success. Each
        /// takes the locker and the file-structure item.
        /// </summary>
        public async Task SendRenameFileAttemptToAnalytics(Locker locker,
            AnalyticsFileStructureItem fileStructureItem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.RenameFileAttempt(locker, fileStructureItem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.RenameFileAttempt(locker, fileStructureItem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Used for a rename failure on the application side, kept separate from the user-failure
        /// event below.
        /// </summary>
        public async Task SendRenameFileAppFailureToAnalytics(Locker locker,
            AnalyticsFileStructureItem fileStructureItem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.RenameFileAppFailure(locker, fileStructureItem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.RenameFileAppFailure(locker, fileStructureItem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Used for a rename failure caused by the user. Callers choose between this and the
        /// app-failure method; the wrapper does not classify the failure.
        /// </summary>
        public async Task SendRenameFileUserFailureToAnalytics(Locker locker,
            AnalyticsFileStructureItem fileStructureItem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.RenameFileUserFailure(locker, fileStructureItem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.RenameFileUserFailure(locker, fileStructureItem);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Success side of a rename; as elsewhere, a null locker or an unrecognised category sends
        /// nothing.
        /// </summary>
        public async Task SendRenameFileSuccessToAnalytics(Locker locker,
            AnalyticsFileStructureItem fileStructureItem
        )
        {
            if (locker == null)
            {
                return;
            }
            switch (locker.GetAnalyticsCategory())
            {
                case AnalyticsCategory.Local:
                    await _fileEventsService.RenameFileSuccess(locker, fileStructureItem);
                    return;
                case AnalyticsCategory.Cloud:
                    await _cloudFileEventsService.RenameFileSuccess(locker, fileStructureItem);
                    return;
                default:
                    return;
            }
        }
    }
}
