/*
 * Code-behind for the About dialog window; the constructor only loads its XAML.
 */
using EvriLix.UIControls.Windows;

namespace EvriLix.Settings.Views
{
    public partial class AboutView : DialogWindow
    {
        #region Methods

        public AboutView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
