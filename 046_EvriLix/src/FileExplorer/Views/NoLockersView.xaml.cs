using System.Windows.Controls;

namespace EvriLix.FileExplorer.Views
{
    public partial class NoLockersView : UserControl
    {
        /// <summary>
        /// The empty state without any locker; no code behind beyond initialization.
        /// </summary>
        public NoLockersView()
        {
            InitializeComponent();
        }
    }
}
