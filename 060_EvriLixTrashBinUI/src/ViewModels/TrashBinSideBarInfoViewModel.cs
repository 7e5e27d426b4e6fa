/*
 * Keeps the trash bin info panel in step with three event aggregator messages. Selection changes
 * fill or clear the header, size, subheader, days and icon. Loading progress toggles the loading
 * flag and records the bin's total size and modified date. A mounted locker path resets the panel.
 * Deselect is the shared reset path, and it falls back to the total size cached by the loading
 * handler. Every bound property goes through Set, so views are notified only when a value actually
 * changes.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Languages;
using EvriLix.SystemBase.Extensions;

namespace EvriLix.TrashBinUI.ViewModels
{
    public class TrashBinSideBarInfoViewModel : Screen, IHandle<TrashBinItemSelectionChangedMessage>, IHandle<TrashBinLoadingProgressChangedMessage>, IHandle<MountedLockerPathMessage>
    {
        /// <summary>
        /// Starts true, so the panel counts as loading until either a completed progress message or
        /// a non-empty selection arrives.
        /// </summary>
        private bool _isLoading = true;
        private bool _singleItemSelected;
        private bool _isMultiSelection;
        private string _loadingProgressString;
        /// <summary>
        /// Default header; Deselect restores this same label.
        /// </summary>
        private string _headerText = Strings.TrashBinLabel;
        private string _sizeText;
        /// <summary>
        /// Not bound: this is the formatted total of the whole bin, kept so that Deselect can put
        /// it back after a selection has overwritten SizeText.
        /// </summary>
        private string _totalSize;
        private string _modifiedDateText;
        private string _subHeader;
        private string _daysRemaining;
        private ImageSource _icon;

        public TrashBinSideBarInfoViewModel()
        {
            Icon = SharedResources.Properties.Resources.TrashBinFolderIconBig.ToImageSource();
        }

        public bool SingleItemSelected
        {
            get => _singleItemSelected;
            set => Set(ref _singleItemSelected, value);
        }

        public bool IsMultiSelection
        {
            get => _isMultiSelection;
            set => Set(ref _isMultiSelection, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => Set(ref _isLoading, value);
        }

        public string LoadingProgressString
        {
            get => _loadingProgressString;
            set => Set(ref _loadingProgressString, value);
        }

        public string HeaderText
        {
            get => _headerText;
            set => Set(ref _headerText, value);
        }

        public string SizeText
        {
            get => _sizeText;
            set => Set(ref _sizeText, value);
        }

        public string ModifiedDateText
        {
            get => _modifiedDateText;
            set => Set(ref _modifiedDateText, value);
        }

        public string SubHeader
        {
            get => _subHeader;
            set => Set(ref _subHeader, value);
        }

        public string DaysRemaining
        {
            get => _daysRemaining;
            set => Set(ref _daysRemaining, value);
        }

        public ImageSource Icon
        {
            get => _icon;
            set => Set(ref _icon, value);
        }

        public Task HandleAsync(TrashBinItemSelectionChangedMessage message, CancellationToken cancellationToken)
        {
            // A count of zero or below is treated as no selection and resets the panel instead of
            // copying the message's fields.
            if (message.SelectedItemsCount <= 0)
            {
                Deselect();
                return Task.CompletedTask;
            }

            HeaderText = message.SelectionHeader;
            SizeText = message.SizeAsString;
            SubHeader = message.SelectionSubHeader;
            DaysRemaining = message.DaysRemaining;
            Icon = message.SelectionImage;

            // Example: a count of 1 sets SingleItemSelected true and IsMultiSelection false; a
            // count of 3 sets the reverse.
            SingleItemSelected = message.SelectedItemsCount == 1;
            IsMultiSelection = message.SelectedItemsCount > 1;
            // A real selection also ends the loading state, even if no completed progress message
            // has arrived yet.
            IsLoading = false;

            return Task.CompletedTask;
        }

        public Task HandleAsync(TrashBinLoadingProgressChangedMessage message, CancellationToken cancellationToken)
        {
            // While loading is still in progress, only the flag changes; the previous size and
            // date stay as they were.
            if (!message.Completed)
            {
                IsLoading = true;
                return Task.CompletedTask;
            }

            // A null SizeInBytes yields a null size string, which then blanks both SizeText and
            // the cached total.
            var size = message.SizeInBytes?.FormatBytes();
            IsLoading = false;
            // "d" is the current culture's short date pattern; a null LastModified leaves the date
            // text null.
            ModifiedDateText = message.LastModified?.ToString("d", CultureInfo.CurrentCulture);
            SizeText = size;
            _totalSize = size;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only SingleItemSelected and IsMultiSelection are reset; SubHeader and DaysRemaining keep
        /// their last values.
        /// </summary>
        private void Deselect()
        {
            SingleItemSelected = false;
            IsMultiSelection = false;
            HeaderText = Strings.TrashBinLabel;
            Icon = SharedResources.Properties.Resources.TrashBinFolderIconBig.ToImageSource();
            // Before any completed loading message has arrived, the cached total is null, so the
            // size text is cleared; IsLoading is left untouched.
            SizeText = _totalSize;
        }

        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            // A newly mounted locker path clears any trash bin selection shown in the panel.
            Deselect();

            return Task.CompletedTask;
        }
    }
}
