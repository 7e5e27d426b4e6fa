/*
 * Code-behind for the release notes dialog window; it only loads its XAML layout.
 */
using EvriLix.UIControls.Styles.Controls;

namespace EvriLix.UpdateReleaseNotes.Views
{
    public partial class UpdateReleaseNotesDialogView : LockerDialogWindow
    {
        public UpdateReleaseNotesDialogView()
        {
            InitializeComponent();
        }
    }
}
