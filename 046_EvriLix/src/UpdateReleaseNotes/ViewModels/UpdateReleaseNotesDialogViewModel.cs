/*
 * Drives the modal dialog that either announces an update or lists the notes of the current
 * version. Assigning ReleaseInformation fills the header, the body and the note list in one go.
 * ShowReleaseNotesOnly therefore has to be set first, because later changes to that flag do not
 * refresh the texts. The three commands set ModalDialogResult to Yes, No or Cancel and then ask
 * the dialog to close.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using EvriLix.Application;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using System.Collections.Generic;
using Windows = System.Windows.Forms;

namespace EvriLix.UpdateReleaseNotes.ViewModels
{
    [AppScope(Scope.Single, false, AppUsing.Client)]
    public class UpdateReleaseNotesDialogViewModel : ModalDialogScreen
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private ReleaseInfo _releaseInformation;
        private string _bodyText;
        private string _headerText;
        private bool _showReleaseNotesOnly;
        private BindableCollection<ReleaseNoteViewModel> _releaseNotes;

        /// <summary>
        /// Setting this is the only way SetupUpdateInformation runs, and assigning the same value
        /// again rebuilds everything.
        /// </summary>
        public ReleaseInfo ReleaseInformation
        {
            get => _releaseInformation;
            set
            {
                _releaseInformation = value;
                SetupUpdateInformation(value);
            }
        }

        public string BodyText
        {
            get => _bodyText;
            set => Set(ref _bodyText, value);
        }

        public string HeaderText
        {
            get => _headerText;
            set => Set(ref _headerText, value);
        }

        public bool ShowReleaseNotesOnly
        {
            get => _showReleaseNotesOnly;
            set => Set(ref _showReleaseNotesOnly, value);
        }

        public BindableCollection<ReleaseNoteViewModel> ReleaseNotes
        {
            get => _releaseNotes;
            set => Set(ref _releaseNotes, value);
        }

        public UpdateReleaseNotesDialogViewModel(IDialogService dialogService) : base(dialogService)
        {
        }

        private void SetupUpdateInformation(ReleaseInfo info)
        {
            try
            {
                HeaderText = ShowReleaseNotesOnly
                    ? Strings.YourEvriLixIsUpToDate
                    : Strings.NewVersionAvailable;

                BodyText = ShowReleaseNotesOnly
                    ? string.Format(Strings.Version, info.Version)
                    : info.Title;

                // Description holds a JSON array of strings, such as ["Feature:New look", "Faster
                // sync"], and each string becomes one note.
                var descriptions = JsonConvert.DeserializeObject<string[]>(info.Description);

                var releases = GetReleaseNotesViewModels(descriptions);

                ReleaseNotes = new BindableCollection<ReleaseNoteViewModel>(releases);
            }
            catch (System.Exception e)
            {
                // Bad JSON, a null Description or a JSON null array all end up here. The header
                // and body set above stay as they are, and ReleaseNotes keeps its previous
                // collection.
                _logger.Error("Failed to setup update information", e, MelranexLoggerScope.Empty);
            }
        }

        /// <summary>
        /// Builds one note per description, in order. A null entry throws inside GetReleaseNote,
        /// and the caller's catch handles it.
        /// </summary>
        private List<ReleaseNoteViewModel> GetReleaseNotesViewModels(string[] descriptions)
        {
            var releaseNoteViewModels = new List<ReleaseNoteViewModel>();

            foreach (var description in descriptions)
            {
                releaseNoteViewModels.Add(ReleaseNoteViewModel.GetReleaseNote(description));
            }

            return releaseNoteViewModels;
        }

        public void UpdateNow()
        {
            ModalDialogResult = System.Windows.Forms.DialogResult.Yes;
            // UpdateNow and RemindLater close with true, while Close passes false.
            TryCloseAsync(true);
        }

        public void RemindLater()
        {
            ModalDialogResult = System.Windows.Forms.DialogResult.No;
            TryCloseAsync(true);
        }

        public void Close()
        {
            ModalDialogResult = System.Windows.Forms.DialogResult.Cancel;
            TryCloseAsync(false);
        }
    }
}
