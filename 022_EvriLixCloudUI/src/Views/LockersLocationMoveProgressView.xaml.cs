using System.Windows.Controls;

namespace EvriLix.CloudUI.Views
{
    public partial class LockersLocationMoveProgressView : UserControl
    {
        /// <summary>
        /// The lockers' move in progress; no code behind beyond initialization.
        /// </summary>
        public LockersLocationMoveProgressView()
        {
            InitializeComponent();
        }
    }
}
