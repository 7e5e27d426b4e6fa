/*
 * Code-behind for a WPF user control. Its automation peer reports only the upgrade button as a
 * child, and only while that button is visible. When the control has no accessible name, the peer
 * falls back to its data context's text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace EvriLix.UI.ActivityList.Views;

public partial class JobActivityView : UserControl
{
    public JobActivityView()
    {
        InitializeComponent();
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new ActivityItemAutomationPeer(this);
    }

    // Inner classes
    private sealed class ActivityItemAutomationPeer(UserControl owner) : UserControlAutomationPeer(owner)
    {
        protected override List<AutomationPeer> GetChildrenCore()
        {
            if (Owner is not JobActivityView view || !view.UpgradeButton.IsVisible)
            {
                return [];
            }

            return UIElementAutomationPeer.CreatePeerForElement(view.UpgradeButton) is { } peer ? [peer] : [];
        }

        protected override string? GetNameCore()
        {
            var name = base.GetNameCore();
            // A blank base name falls back to the data context's ToString. A null context or null
            // text yields an empty string rather than null.
            return string.IsNullOrWhiteSpace(name) ? Owner is FrameworkElement { DataContext: var dc } ? dc?.ToString() ?? string.Empty : string.Empty : name;
        }
    }
}
