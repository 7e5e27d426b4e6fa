using System.Windows.Controls;

namespace EvriLix.Error.Views
{
    /// <summary>
    /// Interaction logic for ErrorView.xaml
    /// </summary>
    public partial class ErrorView : UserControl
    {
        /// <summary>
        /// Bound by name to Error and Close.
        /// </summary>
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
