/*
 * Backs a modal dialog for a folder that already exists at the destination: it shows the folder
 * name and both modified dates and records one decision. Setup starts ConflictChoice at
 * ProceedWithExisting. Overwrite, Rename and Skip each set their own value and close through the
 * base class, while Cancel and any call to the Close override end with Cancel.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Shared;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;

namespace EvriLix.FileCollisions.ViewModels
{
    public class FolderCollisionViewModel: ModalDialogScreen
    {
        #region Fields
        private string _folderName;
        private string _destinationFolderModifiedDate;
        private string _originFolderModifiedDate;
        private FileSystemOperationCollisionDecisionAction _conflictChoice;
        private bool _rememberSelection;
        #endregion

        #region Properties
        public string FolderName
        {
            get => _folderName;
            set => Set(ref _folderName, value);
        }

        public string DestinationFolderModifiedDate
        {
            get => _destinationFolderModifiedDate;
            set => Set(ref _destinationFolderModifiedDate, value);
        }

        public string OriginFolderModifiedDate
        {
            get => _originFolderModifiedDate;
            set => Set(ref _originFolderModifiedDate, value);
        }

        public FileSystemOperationCollisionDecisionAction ConflictChoice
        {
            get => _conflictChoice;
            set => Set(ref _conflictChoice, value);
        }

        public bool RememberSelection
        {
            get => _rememberSelection;
            set => Set(ref _rememberSelection, value);
        }

        public override DialogType DialogType { get; } = DialogType.FolderCollisionModal;
        #endregion
        
        #region Constructor
        public FolderCollisionViewModel(IDialogService dialogService) : base(dialogService)
        {
            // Blank
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Folder clashes default to ProceedWithExisting rather than Replace.
        /// </summary>
        public void Setup(FileSystemOperationItem data)
        {
            FolderName = data.Item.Name;
            // Here origin is the incoming data.Item and the destination date comes from a Folder
            // built on DestinationPath, the reverse naming of FileCollisionViewModel.
            OriginFolderModifiedDate = GetModifiedDate(data.Item);
            DestinationFolderModifiedDate = GetModifiedDate(new Folder(data.DestinationPath));
            ConflictChoice = FileSystemOperationCollisionDecisionAction.ProceedWithExisting;
        }

        private string GetModifiedDate(FileStructureItem item)
        {
            DateTime? date = item.GetFileModifiedDate();
            // A missing date yields an empty string, so the view shows a blank field; otherwise
            // the short g pattern gives both date and time.
            if (date is null)
            {
                return string.Empty;
            }
            return $"{date:g}";
        }
        
        /// <summary>
        /// The decision methods set ConflictChoice and then call base.Close rather than this.Close,
        /// because the override would overwrite the value with Cancel.
        /// </summary>
        public async Task Overwrite()
        {
            ConflictChoice = FileSystemOperationCollisionDecisionAction.Replace;
            await base.Close(DialogResult.None);
        }

        /// <summary>
        /// Rename is recorded as KeepBoth; the mapping lives here rather than in the view.
        /// </summary>
        public async Task Rename()
        {
            ConflictChoice = FileSystemOperationCollisionDecisionAction.KeepBoth;
            await base.Close(DialogResult.None);
        }

        public async Task Skip()
        {
            ConflictChoice = FileSystemOperationCollisionDecisionAction.Skip;
            await base.Close(DialogResult.None);
        }

        /// <summary>
        /// Calls the overridden Close, which sets Cancel, so this path needs no assignment of its
        /// own.
        /// </summary>
        public async Task Cancel()
        {
            await Close(DialogResult.None);
        }

        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            // Runs for Cancel and for any direct call to Close, so the recorded decision after
            // either is always Cancel.
            ConflictChoice = FileSystemOperationCollisionDecisionAction.Cancel;
            await base.Close(dialogResult);
        }
        #endregion
    }
}
