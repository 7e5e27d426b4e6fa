/*
 * Settles file-system operation collisions by asking the user through modal dialogs and caching
 * the answers. Three separate decisions are kept: one general, one for files and one for folders.
 * A resolver skips its dialog and returns its cached value whenever that value is not Undefined.
 * Each resolver first moves onto the WPF UI thread with a blocking Dispatcher.Invoke and calls
 * itself there, so a worker thread waits until the user has answered. Because the service is a
 * singleton, cached answers last as long as the service does.
 */
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Models.CollisionResolver;
using EvriLix.FileCollisions.Models;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.SystemBase.Utils;
using EvriLix.FileSystem.Interfaces;
using EvriLix.FileSystem.Operations;
using System.Windows;
using EvriLix.Application.Abstract;

namespace EvriLix.FileCollisions.ViewModels
{
    [AppScope(Scope.Singleton)]
    public class FileSystemOperationCollisionService : IFileSystemOperationCollisionResolver
    {
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Cached answers; only the resolvers below assign them.
        /// </summary>
        private FileSystemOperationCollisionDecision _generalChoice;
        private FileSystemOperationCollisionDecision _folderChoice;
        private FileSystemOperationCollisionDecision _fileChoice;

        public FileSystemOperationCollisionService(ILockerDialogService lockerDialogService, IDialogService dialogService)
        {
            _lockerDialogService = lockerDialogService;
            _dialogService = dialogService;
        }

        public FileSystemOperationCollisionDecision Resolve(
            FileConflictData fileConflictData
        )
        {
            // The cache check runs on the calling thread before any dispatch, so a cached answer
            // returns without touching the UI thread.
            if (_generalChoice != FileSystemOperationCollisionDecision.Undefined)
            {
                return _generalChoice;
            }

            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                // Re-enters on the UI thread and blocks until it returns; the cache is checked
                // again there, since it may have been set in the meantime.
                return dispatcher.Invoke(() =>
                {
                    return Resolve(fileConflictData);
                });
            }

            var viewModel = new FileCollisionGeneralChoiceViewModel(_dialogService);
            viewModel.Setup(fileConflictData);
            _lockerDialogService.ShowDialog(viewModel);
            // The general answer is stored without any RememberSelection check; if the dialog
            // leaves it Undefined, the next collision asks again.
            _generalChoice = viewModel.ConflictChoice;
            return _generalChoice;
        }

        public FileSystemOperationCollisionDecision ResolveFile(FileSystemOperationItem fileOperationItem)
        {
            if (_fileChoice != FileSystemOperationCollisionDecision.Undefined)
            {
                return _fileChoice;
            }

            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() =>
                {
                    return ResolveFile(fileOperationItem);
                });
            }

            var viewModel = new FileCollisionViewModel(_dialogService);
            viewModel.Setup(fileOperationItem);

            _lockerDialogService.ShowDialog(viewModel);

            // Stored only when the user chose to remember it; otherwise the answer applies to this
            // one file only.
            if (viewModel.RememberSelection)
            {
                _fileChoice = viewModel.ConflictChoice;
            }

            return viewModel.ConflictChoice;
        }

        public FileSystemOperationCollisionDecision ResolveFolder(FileSystemOperationItem fileOperationItem)
        {
            if (_folderChoice != FileSystemOperationCollisionDecision.Undefined)
            {
                return _folderChoice;
            }

            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() =>
                {
                    return ResolveFolder(fileOperationItem);
                });
            }

            var viewModel = new FolderCollisionViewModel(_dialogService);
            viewModel.Setup(fileOperationItem);

            _lockerDialogService.ShowDialog(viewModel);

            // Folder answers are cached only when remembered and defined; an Undefined value would
            // read as not cached anyway.
            if (viewModel.RememberSelection && viewModel.ConflictChoice != FileSystemOperationCollisionDecision.Undefined)
            {
                _folderChoice = viewModel.ConflictChoice;
            }

            return viewModel.ConflictChoice;
        }
    }
}
