/*
 * Gives the job activity view a custom UI automation peer that exposes the upgrade button as its
 * only possible child and supplies a fallback accessible name.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for JobActivityView.xaml
/// </summary>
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

    [SuppressMessage("ReSharper", "UnusedType.Local")]
    private sealed class ActivityItemAutomationPeer : UserControlAutomationPeer
    {
        public ActivityItemAutomationPeer(UserControl owner)
            : base(owner)
        {
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // RecentActivity might be raised very often - avoid creating peers that won't be used
            var view = (JobActivityView)Owner;
            var buttonPeers = new List<AutomationPeer> { };
            var upgradeButton = view.UpgradeButton;

            // A hidden upgrade button yields an empty child list, so no peer is created for it.
            if (!upgradeButton.IsVisible)
            {
                return buttonPeers;
            }

            var peer = UIElementAutomationPeer.CreatePeerForElement(upgradeButton);
            // The button's peer is added only when one is returned, which keeps null out of the
            // list.
            if (peer is not null)
            {
                buttonPeers.Add(peer);
            }

            return buttonPeers;
        }

        protected override string GetNameCore()
        {
            // The name falls back from the base name to the DataContext's ToString text and then
            // to an empty string, so the peer never reports a null name.
            return base.GetNameCore()
                   ?? (Owner as FrameworkElement)?.DataContext?.ToString()
                   ?? string.Empty;
        }
    }
}
