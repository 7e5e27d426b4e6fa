/*
 * Code-behind for the acknowledgments dialog window; the constructor only loads its XAML.
 */
using EvriLix.UIControls.Windows;

namespace EvriLix.Settings.Views
{
    public partial class AcknowledgmentsView : DialogWindow
    {
        #region Methods

        public AcknowledgmentsView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
