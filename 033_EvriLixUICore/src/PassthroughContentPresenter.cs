using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace EvriLix.UI.Core;

/// <summary>
/// A <see cref="ContentPresenter" /> whose automation peer emits no element of its own:
/// its reported name is empty, it is marked neither a control nor a content element, and
/// its children are its owned <see cref="UIElement" />'s children.
/// It serves as the item container of <see cref="NarratorSkippingItemsControl" />, so the
/// container adds no level of its own in the middle of the UIA desktop tree.
/// </summary>
public sealed class PassthroughContentPresenter : ContentPresenter
{
    protected override AutomationPeer OnCreateAutomationPeer()
        => new PassthroughContentPresenterAutomationPeer(this);
}

/// <summary>
/// Peer that stays out of the control and content views with an empty name, so reading goes
/// straight to the children.
/// </summary>
internal sealed class PassthroughContentPresenterAutomationPeer : FrameworkElementAutomationPeer
{
    public PassthroughContentPresenterAutomationPeer(FrameworkElement owner)
        : base(owner)
    {
    }

    protected override bool IsControlElementCore() => false;

    protected override bool IsContentElementCore() => false;

    protected override string GetNameCore() => string.Empty;

    /// <summary>
    /// A null child list from the base becomes empty, so callers never get null.
    /// </summary>
    protected override List<AutomationPeer> GetChildrenCore()
        => base.GetChildrenCore() ?? [];
}
