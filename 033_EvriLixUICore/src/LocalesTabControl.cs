/*
 * Tab types whose automation peers report themselves as neither control nor content elements, so
 * the tab strip stays in the raw UIA view but drops out of the control and content views.
 * PageSwitcherTabControl replaces its own peer and, through CreateItemAutomationPeer, the peer of
 * every item. PageSwitcherTabItem replaces the wrapper peer that a TabItem container creates for
 * itself.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace EvriLix.UI.Core;

/// <summary>
/// A TabControl used to switch pages: its own UIA peer and the peers of its items are
/// marked non-control/non-content so Narrator's virtual cursor skips them.
/// </summary>
public class PageSwitcherTabItem : TabItem
{
    protected override AutomationPeer OnCreateAutomationPeer()
        => new PrunedTabItemWrapperPeer(this);

    private sealed class PrunedTabItemWrapperPeer : TabItemWrapperAutomationPeer
    {
        public PrunedTabItemWrapperPeer(TabItem owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Both flags must be false to drop the element from both the control and content views;
        /// clearing only one would leave it in the other.
        /// </summary>
        protected override bool IsControlElementCore() => false;

        protected override bool IsContentElementCore() => false;
    }
}

public class PageSwitcherTabControl : TabControl
{
    protected override AutomationPeer OnCreateAutomationPeer()
        => new PrunedTabControlPeer(this);

    private sealed class PrunedTabControlPeer : TabControlAutomationPeer
    {
        public PrunedTabControlPeer(TabControl owner)
            : base(owner)
        {
        }

        protected override bool IsControlElementCore() => false;

        protected override bool IsContentElementCore() => false;

        /// <summary>
        /// Runs once for each item, including items added later, so every tab gets the pruned peer
        /// instead of the default TabItemAutomationPeer, which reports itself as a control.
        /// </summary>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
            => new PrunedTabItemPeer(item, this);
    }

    private sealed class PrunedTabItemPeer : TabItemAutomationPeer
    {
        public PrunedTabItemPeer(object owner, TabControlAutomationPeer tabControlPeer)
            : base(owner, tabControlPeer)
        {
        }

        protected override bool IsControlElementCore() => false;

        protected override bool IsContentElementCore() => false;
    }
}
