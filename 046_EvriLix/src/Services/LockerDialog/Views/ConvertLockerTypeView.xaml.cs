/*
 * Code-behind for ConvertLockerTypeView, a user control whose constructor only loads its XAML
 * layout.
 */
using System.Windows.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    /// <summary>
    /// Interaction logic for ConvertLockerTypeView.xaml
    /// </summary>
    public partial class ConvertLockerTypeView : UserControl
    {
        public ConvertLockerTypeView()
        {
            InitializeComponent();
        }
    }
}
