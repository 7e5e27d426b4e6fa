/*
 * Dialog for a locker the app can no longer reach. It shows a shortened form of the locker path.
 * The user can remove the entry, locate the locker again, or just close the dialog, and closing
 * tells the locker manager the list changed. The display path is computed once, in the
 * constructor.
 */
using System.Threading.Tasks;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;
using EvriLix.Services;
using System.Windows.Forms;
using System;
using System.IO;
using EvriLix.Core.Contracts;
using Autofac;
using System.Linq;
using EvriLix.Core.Settings;
using EvriLix.Data.Languages;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    public class LockerUnavailableViewModel : ModalDialogScreen
    {
        private const int MAX_PATH_CHUNKS_TO_DISPLAY = 3;

        private readonly ILockerInitializer _lockerInitializer;
        private readonly ILockerManager _lockerManager;
        private readonly ILockerDeleteService _lockerDeleteService;

        private string _lockerPathToDisplay;
        private Locker _locker;

        public LockerUnavailableViewModel(
            IDialogService dialogService,
            ILockerInitializer lockerInitializer,
            ILockerManager lockerManager,
            ILockerDeleteService lockerDeleteService,
            Locker locker
        ) : base(dialogService)
        {
            _lockerInitializer = lockerInitializer;
            _lockerManager = lockerManager;
            _lockerDeleteService = lockerDeleteService;

            _locker = locker;

            // Runs in the constructor so LockerPathToDisplay is set before any view binds to it.
            Initialize();
        }

        public override DialogType DialogType => DialogType.Controls;

        public string LockerPathToDisplay {
            get => _lockerPathToDisplay;
            set => Set(ref _lockerPathToDisplay, value);
        }

        public async Task RemoveFromSidebar()
        {
            // Removes the entry by its path before the dialog closes.
            await _lockerDeleteService.RemoveLockerFromList(_locker.Path);
            await Close(DialogResult.None);
        }

        public async Task Locate()
        {
            // If OpenLocker returns false, nothing is removed and the dialog stays open.
            if(await _lockerInitializer.OpenLocker()){
                await _lockerDeleteService.RemoveLockerFromList(_locker.Path);
                await Close(DialogResult.None);
            }
        }

        private void Initialize()
        {
            var pathChunks = _locker.Path.Split(Path.DirectorySeparatorChar);
            var lenght = pathChunks.Length;

            // With more than three chunks, this joins the chunks at positions length-4 to length-2
            // with backslashes; otherwise it shows the whole path. For example, "C:\a\b\c\d"
            // splits into five chunks, so the joined result is "a\b\c".
            LockerPathToDisplay = lenght > MAX_PATH_CHUNKS_TO_DISPLAY
                ? string.Join("\\", pathChunks[lenght - 4], pathChunks[lenght - 3], pathChunks[lenght - 2])
                : _locker.Path;
        }

        public async Task CloseWindow()
        {
            // Tells the locker manager the lockers changed before the dialog closes.
            _lockerManager.NotifyLockersUpdated();
            await Close(DialogResult.None);
        }
    }
}
