/*
 * Code-behind for the create-locker dialog window: it loads its XAML and selects the text of the
 * lockerName box.
 */
using System.Windows;
using EvriLix.UIControls.Windows;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class CreateLockerView : DialogWindow
    {
        public CreateLockerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selecting the whole name lets the user's first keystroke replace it.
        /// </summary>
        private void SetDefaultLockerName(object sender, RoutedEventArgs e)
        {
            lockerName.SelectAll();
        }
    }
}
