using System.Threading.Tasks;
using System.Windows.Forms;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Data.Client.Contracts.Windows
{
    /// <summary>
    /// Contract for opening the locker dialogs; each method returns a task tied to its window, and
    /// the ones typed DialogResult report the button that closed it.
    /// </summary>
    public interface ILockerDialogService
    {
        /// <summary>
        /// Method to dynamically construct a manual progress bar view, based on the title and size given.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="maxSize"></param>
        /// <returns>An instance of IManualUpdateProgressBarViewModel which allows for the reading and writing of the progress bar.</returns>
        Task<IManualUpdateProgressBarViewModel> ShowManualProgressBarDialog(string title, long maxSize);

        /// <summary>
        /// Method to dynamically construct an 'About' view.
        /// </summary>
        /// <returns>An idle task which only represents the lifetime of the constructed window.</returns>
        Task ShowAbout();

        /// <summary>
        /// Method to dynamically construct a 'Create Locker' view.
        /// </summary>
        /// <param name="lockerSource">Determines the source for the creation of the locker.</param>
        /// <returns>An idle task which only represents the lifetime of the constructed window.</returns>
        Task ShowCreateNewLockerDialog(LockerSource lockerSource);

        /// <summary>
        /// Method to dynamically construct a 'Convert To Locker' view.
        /// </summary>
        /// <param name="lockerPath">The path of the file for the locker to be created.</param>
        /// <param name="sourcePath">The path of the files for the source of the locker for the one to be created.</param>
        /// <returns>An idle task which only represents the lifetime of the constructed window.</returns>
        Task ShowConvertToLockerDialog(string lockerPath, string sourcePath);

        /// <summary>
        /// Asks whether to close the application while encryption is still running; the caller acts
        /// on the returned result.
        /// </summary>
        Task<DialogResult> ShowConfirmCloseWhileEncrypting();

        /// <summary>
        /// The cloud flag lets one dialog word the copy-or-move choice for both cloud and local
        /// lockers.
        /// </summary>
        Task<DialogResult> ShowCopyOrMoveAlert(bool isCloudLocker);

        Task<DialogResult> ShowLockerFilesInUseDialog();

        Task ShowLockerNameSyncError(string lockerName);

        /// <summary>
        /// When showReleaseNotesOnly is true only the notes are shown; it defaults to false.
        /// </summary>
        Task<DialogResult> ShowUpdateReleaseNotesDialog(ReleaseInfo releaseInfo, bool showReleaseNotesOnly = false);

        Task ShowWelcomeScreen();

        Task ShowAcknowledgments();

        /// <summary>
        /// Offers to download the listed cloud files of the locker and returns the user's answer.
        /// </summary>
        Task<DialogResult> ShowDownloadFilesDialog(Locker locker, SimplifiedNLCloudFile[] files);

        Task ShowLockerUnavailableDialog(Locker locker);

        Task ShowFileSyncErrorDialog(Locker locker);

        Task ShowStatusDialog(LockerStatus status, Locker locker);

        Task ShowRemoveFromSidebarConfirmation(Locker locker);

        /// <summary>
        /// The leave action is passed in as a delegate so the dialog can run it only after the user
        /// confirms.
        /// </summary>
        Task ShowLeaveLockerConfirmationDialog(string lockerName, System.Func<System.Threading.Tasks.Task> leaveLockerTask);

        /// <summary>
        /// The removal of access for the receiver is passed in as a delegate and runs only on
        /// confirmation.
        /// </summary>
        Task ShowRemoveLockerAccessConfirmationDialog(Locker locker, string receiver, System.Func<System.Threading.Tasks.Task> removeAccessTask);

        /// <summary>
        /// Method to dynamically construct a 'Locker Share' view.
        /// </summary>
        /// <param name="locker">The instance of Locker to represent in the view.</param>
        /// <returns>An idle task which only represents the lifetime of the constructed window.</returns>
        Task OpenLockerShareDialog(Locker locker);

        Task ShowAddPeopleToShareDialog(Locker locker);

        /// <summary>
        /// Both the locker id and the file id are needed to identify the shared file.
        /// </summary>
        Task ShowShareFileViaLinkDialog(System.Guid lockerId, System.Guid fileId, ShareFileViaLinkData shareViaLinkData = null);

        Task ShowReadonlyWarning();

        /// <summary>
        /// Method to dynamically construct a 'Delete Locker' view.
        /// </summary>
        /// <param name="locker">The instance of Locker to represent in the view.</param>
        /// <returns>An idle task which only represents the lifetime of the constructed window.</returns>
        Task OpenDeleteLockerModal(Locker locker);

        /// <summary>
        /// Opens the dialog that converts a locker between its types.
        /// </summary>
        Task ConvertLockerType(Locker locker);

        Task ShowShareLockerViaLinkDeleteScreen(ShareLockerViaLinkData shareViaLinkData);

        /// <summary>
        /// Unlike the locker variant, this one also takes the file id of the shared link.
        /// </summary>
        Task ShowShareFileViaLinkDeleteScreen(System.Guid fileId, ShareFileViaLinkData shareViaLinkData);
    }
}
