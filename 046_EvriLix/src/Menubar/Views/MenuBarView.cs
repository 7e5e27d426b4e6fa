/*
 * Keeps the user plan menu tooltip hidden unless its text is cut off. The handler first cancels
 * the tooltip, then checks the UserEmail text block, or PlanName if UserEmail is missing, and
 * shows the tooltip only when that text is trimmed. A source that is not a MenuItem stays
 * cancelled.
 */
using System.Windows.Controls;
using EvriLix.Application.Utils;
using EvriLix.UIControls.Styles.Typography.Controls;

namespace EvriLix.Menubar.Views {
  /// <summary>
  /// Interaction logic for MenuBarView.xaml
  /// </summary>
  public partial class MenuBarView : UserControl {
    public MenuBarView() {
      InitializeComponent();
    }

    private void UserPlanInformationMenu_ToolTipOpening(object sender, ToolTipEventArgs e) {

      e.Handled = true;
      if (e.Source is not MenuItem menuItem) {
        return;
      }

      var uiElement = VisualTreeElementsHelper.FindChildByName<TextBlockBase>(menuItem, "UserEmail");

      if (uiElement != null) {
        e.Handled = !uiElement.IsTextTrimmed;
        return;
      }

      var planName = VisualTreeElementsHelper.FindChildByName<TextBlockBase>(menuItem, "PlanName");

      if (planName != null) {
        e.Handled = !planName.IsTextTrimmed;
        return;
      }
    }
  }
}
