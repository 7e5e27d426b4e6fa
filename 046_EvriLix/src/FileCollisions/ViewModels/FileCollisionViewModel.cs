/*
 * Backs a modal dialog that shows one incoming file system item beside the item already at its
 * destination path, and records how the clash should be resolved. Setup wraps DestinationPath in a
 * Folder object. It then fills two thumbnails, a unique-path file name and one text line per side
 * with name, size and modified time, and tags the newer side. ConflictChoice starts as Replace;
 * Proceed closes through the base class and keeps it, while the Close override sets Cancel first.
 */
using System;
using System.Windows.Media;
using System.Windows.Forms;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Shared;
using EvriLix.FileSystem.Shared.Icons;
using EvriLix.FileSystem.Shared.Icons.Enums;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Application;
using EvriLix.Data.Client.Contracts;
using static Alphaleonis.Win32.Filesystem.Path;

namespace EvriLix.FileCollisions.ViewModels
{
    public class FileCollisionViewModel: ModalDialogScreen
    {
        #region Fields
        private FileSystemOperationCollisionDecisionAction _conflictChoice;
        private ImageSource _conflictImage;
        private ImageSource _originImage;
        private bool _rememberSelection;
        private string _renamedItem;
        private string _originFileInformation;
        private string _conflictFileInformation;
        #endregion

        #region Properties
        public FileSystemOperationCollisionDecisionAction ConflictChoice
        {
            get => _conflictChoice;
            set => Set(ref _conflictChoice, value);
        }

        public ImageSource ConflictImage
        {
            get => _conflictImage;
            set => Set(ref _conflictImage, value);
        }
        
        public ImageSource OriginImage
        {
            get => _originImage;
            set => Set(ref _originImage, value);
        }

        public bool RememberSelection
        {
            get => _rememberSelection;
            set => Set(ref _rememberSelection, value);
        }

        public string RenamedItem
        {
            get => _renamedItem;
            set => Set(ref _renamedItem, value);
        }

        public string OriginFileInformation
        {
            get => _originFileInformation;
            set => Set(ref _originFileInformation, value);
        }

        public string ConflictFileInformation
        {
            get => _conflictFileInformation;
            set => Set(ref _conflictFileInformation, value);
        }

        public override DialogType DialogType { get; } = DialogType.FileCollisionModal;
        #endregion
        
        #region Constructor
        public FileCollisionViewModel(IDialogService dialogService) : base(dialogService)
        {
            // Blank
        }
        #endregion

        #region Implementation
        public void Setup(FileSystemOperationItem data)
        {
            // In this class origin means the existing item at DestinationPath and conflict means
            // the incoming data.Item; FolderCollisionViewModel uses origin for the incoming side
            // instead.
            var origin = Folder.Create(data.DestinationPath, null);

            // Replace is the default decision until the user picks something else or closes the
            // dialog.
            ConflictChoice = FileSystemOperationCollisionDecisionAction.Replace;
            ConflictImage = GetItemThumbnail(data.Item);
            OriginImage = GetItemThumbnail(origin);
            // Only the file name part of the path returned by ResolveUniquePath is kept for
            // display.
            RenamedItem = GetFileName(FileSystemManagerHelper.ResolveUniquePath(data.Item.Path));
            SetFileInformation(data.Item, origin);
        }

        private void SetFileInformation(FileStructureItem conflict, FileStructureItem origin)
        {
            DateTime? conflictTime = conflict.GetFileModifiedDate();
            DateTime? originTime = origin.GetFileModifiedDate();
            // This is a lifted comparison on nullable dates: if either time is null the result is
            // false, so the origin side gets the Newer tag, and equal times also tag the origin.
            // Conflict 10:00 against origin 09:00 gives true and tags only the conflict side.
            var isConflictNewer = conflictTime > originTime;
            // Each string is the file name, a line break, then the formatted size and the time in
            // the short g pattern; a null time prints nothing. Exactly one of the two strings
            // carries Collisions.Newer.
            ConflictFileInformation = $"{GetFileName(conflict.Path)}\n{conflict.GetItemSize().FormatBytes()} {conflictTime:g} " 
                                      + (isConflictNewer ? Collisions.Newer : String.Empty);
            OriginFileInformation = $"{GetFileName(origin.Path)}\n{origin.GetItemSize().FormatBytes()} {originTime:g} " 
                                    + (isConflictNewer ? String.Empty : Collisions.Newer);
        }

        private ImageSource GetItemThumbnail(FileStructureItem item)
        {
            // Items that are not on disk get a generic icon chosen from the path and the container
            // flag, so the folder and shell branches below only run for existing items.
            if (!item.Exists())
            {
                return IconManager.GetFileTypeIcon(item.Path, IconSize.Medium, item.IsContainer);
            }
            
            if (item is Folder folder)
            {
                return IconManager.ResolveFolderIcon(IconSize.Medium, folder.AnyChildrenItems());
            }
            
            return IconManager.GetShellFileThumbnail(item.Path, IconSize.Medium);
        }

        /// <summary>
        /// Closes through the base class so the bound ConflictChoice survives; the override below
        /// would reset it.
        /// </summary>
        public async Task Proceed()
        {
            await base.Close(DialogResult.None);
        }

        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            ConflictChoice = FileSystemOperationCollisionDecisionAction.Cancel;
            await base.Close(dialogResult);
        }
        #endregion
        
    }
}
