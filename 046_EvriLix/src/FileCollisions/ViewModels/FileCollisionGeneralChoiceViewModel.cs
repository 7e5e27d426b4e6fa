/*
 * Backs a modal dialog that summarizes a file conflict during a copy or move and collects one
 * decision for it. The caller passes a FileConflictData to Setup. Setup copies the total count,
 * maps the operation type to a copy-or-move value and reduces the destination and location paths
 * to their parent folder names. ConflictChoice holds the result: ProceedWithSelected leaves it as
 * set, while the Close override replaces it with Cancel before handing off to ModalDialogScreen.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.CollisionResolver;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;
using static Alphaleonis.Win32.Filesystem.Path;
using DialogResult = System.Windows.Forms.DialogResult;

namespace EvriLix.FileCollisions.ViewModels
{
    public class FileCollisionGeneralChoiceViewModel: ModalDialogScreen
    {
        #region Fields
        private CopyOrMoveEnum _action;
        private int _totalCount;
        private string _destination;
        private string _location;
        private FileSystemOperationCollisionDecisionAction _conflictChoice;
        #endregion

        #region Properties
        public CopyOrMoveEnum Action {
            get => _action;
            set => Set(ref _action, value);
        }

        public int TotalCount {
            get => _totalCount;
            set => Set(ref _totalCount, value);
        }

        public string Destination {
            get => _destination;
            set => Set(ref _destination, value);
        }

        public string Location {
            get => _location;
            set => Set(ref _location, value);
        }

        public FileSystemOperationCollisionDecisionAction ConflictChoice
        {
            get => _conflictChoice;
            set => Set(ref _conflictChoice, value);
        }

        public override DialogType DialogType { get; } = DialogType.FileCollisionGeneralChoiceModal;
        #endregion

        #region Constructor
        public FileCollisionGeneralChoiceViewModel(IDialogService dialogService) : base(dialogService)
        {
            // Blank
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Fills the dialog from one conflict summary and preselects Replace, so a plain proceed
        /// keeps that choice unless the view binds a different one.
        /// </summary>
        public void Setup(FileConflictData data)
        {
            TotalCount = data.TotalCount;
            Action = SetAction(data.Action);
            // Keeps only the parent folder's name: for a destination of C:\Data\Reports\a.txt,
            // GetDirectoryName gives C:\Data\Reports and GetFileName then gives Reports.
            Destination = GetFileName(GetDirectoryName(data.Destination));
            Location = GetFileName(GetDirectoryName(data.Location));
            ConflictChoice = FileSystemOperationCollisionDecisionAction.Replace;
        }

        /// <summary>
        /// Copy or move, depending on the operation
        /// </summary>
        /// <returns>Returns enum based on Action type</returns>
        private CopyOrMoveEnum SetAction(FileSystemOperationType actionType)
        {
            // Both copy kinds map to Selected and both move kinds to Move; any other operation
            // type falls through the switch to the final Selected.
            switch (actionType)
            {
                case FileSystemOperationType.Copy:
                case FileSystemOperationType.CopyToLocker:
                    return CopyOrMoveEnum.Selected;

                case FileSystemOperationType.Move:
                    return CopyOrMoveEnum.Move;

                case FileSystemOperationType.MoveWithinLocker:
                    return CopyOrMoveEnum.Move;
            }

            return CopyOrMoveEnum.Selected;
        }

        /// <summary>
        /// Calls the base class's Close directly and skips the Close override, so ConflictChoice
        /// keeps the value set by Setup or the view instead of being reset to Cancel.
        /// </summary>
        public async Task ProceedWithSelected()
        {
            await base.Close(DialogResult.None);
        }

        /// <summary>
        /// Every other way of closing the dialog reports Cancel, so dismissing it can never be read
        /// as the preselected Replace.
        /// </summary>
        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            // Assigned before the base close runs, so the value is already Cancel by the time the
            // dialog has closed.
            ConflictChoice = FileSystemOperationCollisionDecisionAction.Cancel;
            await base.Close(dialogResult);
        }
        #endregion
    }
}
