using System.Windows.Controls;

namespace EvriLix.ConnectionError.Views
{
    public partial class ConnectionErrorView : UserControl
    {
        /// <summary>
        /// Builds the view defined in the matching XAML.
        /// </summary>
        public ConnectionErrorView()
        {
            InitializeComponent();
        }
    }
}
