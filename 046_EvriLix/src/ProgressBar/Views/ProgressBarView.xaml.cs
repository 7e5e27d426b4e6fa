/*
 * Code-behind for a progress window that only loads its XAML layout.
 */
using System.Windows.Controls;
using EvriLix.UIControls.Windows;

namespace EvriLix.ProgressBar.Views
{
    public partial class ProgressBarView : DialogWindow
    {
        public ProgressBarView()
        {
            this.InitializeComponent();
        }
    }
}
