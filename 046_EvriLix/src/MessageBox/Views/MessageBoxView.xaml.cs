/*
 * Code-behind for the message box window; once its content has rendered, it moves keyboard focus
 * to the default button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriLix.UIControls.Windows;

namespace EvriLix.MessageBox.Views {
    /// <summary>
    /// Interaction logic for MessageBoxView.xaml
    /// </summary>
    public partial class MessageBoxView : DialogWindow {
        public MessageBoxView() {
            InitializeComponent();
        }

        private void OnContentRendered(object sender, System.EventArgs e) {
            GetFocus();
        }

        /// <summary>
        /// Yes is checked before Ok, so if both are found and marked default, Ok ends up with
        /// focus; if neither is, focus is left where it was.
        /// </summary>
        private void GetFocus() {
            if (ButtonPanel.FindName("PART_YesButton") is Button yesBtn && yesBtn.IsDefault) {
                _ = Keyboard.Focus(yesBtn);
            }

            if (ButtonPanel.FindName("PART_OkButton") is Button okBtn && okBtn.IsDefault) {
                _ = Keyboard.Focus(okBtn);
            }
        }
    }
}
