/*
 * Asks the user how to settle file-system collisions through one of three dialogs: a general
 * choice for a whole operation, a per-file prompt or a per-folder prompt. Each method first makes
 * sure it is on the WPF dispatcher thread and, if not, re-enters itself there. It then takes a
 * view model from its factory, calls Setup, awaits ShowDialog and turns the view model's choice
 * into a decision. The three factories are the only fields, and each resolve call invokes its
 * factory once for that single prompt.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using EvriLix.Data.Models;
using EvriLix.Data.Models.CollisionResolver;
using EvriLix.FileCollisions.ViewModels;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;

// ReSharper disable once CheckNamespace
namespace EvriLix.Services.FileSystemOperationCollision
{
    [AppScope(Scope.MainAppOnly, registerAsInterface: true)]
    public class FileSystemOperationCollisionService : IFileSystemOperationCollisionService
    {
        private readonly Func<FileCollisionGeneralChoiceViewModel> _fileCollisionGeneralViewModelFactory;
        private readonly Func<FileCollisionViewModel> _fileCollisionViewModelFactory;
        private readonly Func<FolderCollisionViewModel> _folderCollisionViewModelFactory;

        public FileSystemOperationCollisionService(
            Func<FileCollisionGeneralChoiceViewModel> fileCollisionGeneralViewModelFactory,
            Func<FileCollisionViewModel> fileCollisionViewModelFactory,
            Func<FolderCollisionViewModel> folderCollisionViewModelFactory)
        {
            _fileCollisionGeneralViewModelFactory = fileCollisionGeneralViewModelFactory;
            _fileCollisionViewModelFactory = fileCollisionViewModelFactory;
            _folderCollisionViewModelFactory = folderCollisionViewModelFactory;
        }

        public async Task<FileSystemOperationCollisionDecision> ResolveOperation(FileConflictData fileConflictData)
        {
            // Dispatcher.Invoke runs the lambda synchronously on the UI thread and hands back the
            // Task that the nested call returns, so this thread awaits the dialog result while the
            // UI work runs on the dispatcher. On that nested call CheckAccess is true, so this
            // branch is not taken a second time.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                return await System.Windows.Application.Current.Dispatcher.Invoke(() => ResolveOperation(fileConflictData));
            }
            var viewModel = _fileCollisionGeneralViewModelFactory();

            viewModel.Setup(fileConflictData);
            await viewModel.ShowDialog();

            // The operation-level answer is always marked as remembered, whatever the user picked
            // in the dialog.
            return new FileSystemOperationCollisionDecision
            {
                Action = viewModel.ConflictChoice,
                RememberSelection = true,
            };
        }

        public async Task<FileSystemOperationCollisionDecision> ResolveFile(FileSystemOperationItem fileSystemOperationItem)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                return await System.Windows.Application.Current.Dispatcher.Invoke(() => ResolveFile(fileSystemOperationItem));
            }
            var viewModel = _fileCollisionViewModelFactory();

            viewModel.Setup(fileSystemOperationItem);
            await viewModel.ShowDialog();

            return new FileSystemOperationCollisionDecision
            {
                Action = viewModel.ConflictChoice,
                RememberSelection = viewModel.RememberSelection,
            };
        }

        public async Task<FileSystemOperationCollisionDecision> ResolveFolder(FileSystemOperationItem fileSystemOperationItem)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                return await System.Windows.Application.Current.Dispatcher.Invoke(() => ResolveFolder(fileSystemOperationItem));
            }
            var viewModel = _folderCollisionViewModelFactory();

            viewModel.Setup(fileSystemOperationItem);
            await viewModel.ShowDialog();

            // A folder choice counts as remembered only when it is not Cancel. For example, Cancel
            // with the remember option set yields RememberSelection false. ResolveFile passes the
            // flag through unchanged.
            return new FileSystemOperationCollisionDecision
            {
                Action = viewModel.ConflictChoice,
                RememberSelection = viewModel.RememberSelection && viewModel.ConflictChoice != EvriLix.Data.Enums.FileSystemOperationCollisionDecisionAction.Cancel,
            };
        }
    }
}
