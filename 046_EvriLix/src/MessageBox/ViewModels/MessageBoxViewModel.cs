/*
 * Shows a modal message box on the UI thread and returns which button closed it. Show copies its
 * arguments into this instance's bindable properties, picks a default button if none is given, and
 * opens the dialog centred on the main window. It then returns Result, which Close sets before
 * closing the window. Each call overwrites the same fields. The error, info, warning and confirm
 * helpers are presets over Show. ShowToast builds a separate popup object on each call.
 */
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.MessageBox.Interface;
using EvriLix.Toast.ViewModels;

namespace EvriLix.MessageBox.ViewModels
{
    /// <summary>
    /// The view binds to these properties, so every setter goes through Set, which raises change
    /// notification.
    /// </summary>
    public class MessageBoxViewModel : Screen, IMessageBox
    {
        #region Private fields

        private readonly IWindowManager _windowManager;
        private string                  _title;
        private string                  _text;
        private MessageBoxButton        _buttons;
        private MessageBoxImage         _image;
        private MessageBoxResult        _result;
        private MessageBoxResult        _defaultSelection;

        #endregion Private fields

        #region Public visibility properties

        /// <summary>
        /// These flags are computed from Buttons and have no backing field. OK shows for OK and
        /// OKCancel, Yes and No for YesNo and YesNoCancel, and Cancel for OKCancel and YesNoCancel.
        /// </summary>
        public bool OkButtonVisibility
        {
            get
            {
                return Buttons == MessageBoxButton.OK || Buttons == MessageBoxButton.OKCancel;
            }
        }

        public bool NoButtonVisibility
        {
            get
            {
                return Buttons == MessageBoxButton.YesNo || Buttons == MessageBoxButton.YesNoCancel;
            }
        }

        public bool YesButtonVisibility
        {
            get
            {
                return Buttons == MessageBoxButton.YesNo || Buttons == MessageBoxButton.YesNoCancel;
            }
        }

        public bool CancelButtonVisibility
        {
            get
            {
                return Buttons == MessageBoxButton.YesNoCancel || Buttons == MessageBoxButton.OKCancel;
            }
        }

        #endregion Public visibility properties

        #region Public fields

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                Set(ref _title, value);
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                Set(ref _text, value);
            }
        }

        public MessageBoxButton Buttons
        {
            get
            {
                return _buttons;
            }
            set
            {
                Set(ref _buttons, value);

                // The four visibility flags depend only on Buttons, so they must be re-announced
                // here or the view keeps showing the previous button set.
                NotifyOfPropertyChange(() => OkButtonVisibility);
                NotifyOfPropertyChange(() => YesButtonVisibility);
                NotifyOfPropertyChange(() => NoButtonVisibility);
                NotifyOfPropertyChange(() => CancelButtonVisibility);
            }
        }

        public MessageBoxImage Image
        {
            get
            {
                return _image;
            }
            set
            {
                Set(ref _image, value);
            }
        }

        public MessageBoxResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                Set(ref _result, value);
            }
        }

        public MessageBoxResult DefaultSelection
        {
            get
            {
                return _defaultSelection;
            }
            set
            {
                Set(ref _defaultSelection, value);
            }
        }

        #endregion Public fields

        public MessageBoxViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }

        #region Public methods

        /// <summary>
        /// Show's task is not awaited, so these presets return once Show reaches its first await.
        /// </summary>
        public void ShowErrorMessage(string text, string title)
        {
            Show(text, title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        public void ShowInfoMessage(string text, string title)
        {
            Show(text, title, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
        }

        public void ShowWarningMessage(string text, string title)
        {
            Show(text, title, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
        }

        /// <summary>
        /// Only Yes counts as true. No, or a window closed without Close leaving Result at None,
        /// gives false. With the default argument None, the default button becomes Yes.
        /// </summary>
        public async Task<bool> ConfirmMessage(
            string              text,
            string              title         = "",
            MessageBoxResult    defaultButton = MessageBoxResult.None)
        {
            var result = await Show(text, title, MessageBoxButton.YesNo, MessageBoxImage.Question, defaultButton);
            return result == MessageBoxResult.Yes;
        }

        public async Task<MessageBoxResult> Show(
            string              text,
            string              title,
            MessageBoxButton    button,
            MessageBoxImage     image,
            MessageBoxResult    defaultResult)
        {
            // Show touches bound properties and opens a window, so a call from another thread
            // re-enters itself on the dispatcher. The inner Invoke returns the inner Show's task,
            // which is awaited here.
            var dispatcher = System.Windows.Application.Current.Dispatcher;

            if (!dispatcher.CheckAccess())
            {
                return await dispatcher.Invoke(() => Show(text, title, button, image, defaultResult));
            }

            Title               = title;
            Text                = text;
            Buttons             = button;
            Image               = image;
            DefaultSelection    = defaultResult;

            // MessageBoxResult's default is None. For example, YesNo with None becomes Yes.
            if (DefaultSelection == default)
            {
                SetCorrectDefaultSelection();
            }

            // This is reset before opening, so a window closed without Close returns None rather
            // than the previous dialog's answer.
            Result              = MessageBoxResult.None;

            // Caliburn's window manager applies each member of this dynamic object as a property
            // on the created window, here its owner and centring.
            dynamic settings            = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Owner                 = System.Windows.Application.Current.MainWindow;

            // This completes only after the dialog closes, so Result then holds what Close stored.
            await _windowManager.ShowDialogAsync(this, null, settings);
            return Result;
        }

        /// <summary>
        /// Result is assigned before TryCloseAsync so that Show, when it resumes after the dialog
        /// closes, reads this value.
        /// </summary>
        public async Task Close(MessageBoxResult messageBoxResult)
        {
            Result = messageBoxResult;

            await TryCloseAsync();
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Button sets not listed in the switch leave DefaultSelection at None.
        /// </summary>
        private void SetCorrectDefaultSelection()
        {
            switch (Buttons)
            {
                case MessageBoxButton.OK:
                    DefaultSelection = MessageBoxResult.OK;
                    break;
                
                case MessageBoxButton.OKCancel:
                    DefaultSelection = MessageBoxResult.OK;
                    break;
                
                case MessageBoxButton.YesNoCancel:
                    DefaultSelection = MessageBoxResult.Yes;
                    break;
                
                case MessageBoxButton.YesNo:
                    DefaultSelection = MessageBoxResult.Yes;
                    break;
            }
        }

        #endregion Private methods

        /// <summary>
        /// A new ToastViewModel is created on each call and returned to the caller. The
        /// timeToDisplay value goes to its constructor unchanged. PlacementTarget positions the
        /// popup relative to the given element.
        /// </summary>
        public async Task<IToast> ShowToast(UIElement element, string text, int timeToDisplay)
        {
            var toast = new ToastViewModel(timeToDisplay);

            toast.Text                 = text;
            toast.PlacementTarget      = element;

            dynamic settings           = new System.Dynamic.ExpandoObject();
            settings.Owner             = System.Windows.Application.Current.MainWindow;

            await _windowManager.ShowPopupAsync(toast, null, settings);
            
            // IsOpen is set only after the popup view has been created by ShowPopupAsync.
            toast.IsOpen = true;

            return toast;
        }
    }
}
