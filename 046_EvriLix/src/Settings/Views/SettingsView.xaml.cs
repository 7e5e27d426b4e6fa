/*
 * Code-behind for the settings user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace EvriLix.Settings.Views
{
    public partial class SettingsView : UserControl
    {
        #region Methods

        public SettingsView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
