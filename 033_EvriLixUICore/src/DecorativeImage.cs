using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace EvriLix.UI.Core;

/// <summary>
/// An Image that contributes no UIA element. Pure-decoration images (brand logos
/// inside HintText, etc.) should use this instead of Image so Narrator skips them.
/// </summary>
public class DecorativeImage : Image
{
    protected override AutomationPeer OnCreateAutomationPeer()
        => new DecorativeImageAutomationPeer(this);

    /// <summary>
    /// Neither control nor content element and with no children, so the image drops out of both UIA
    /// views.
    /// </summary>
    private sealed class DecorativeImageAutomationPeer : ImageAutomationPeer
    {
        public DecorativeImageAutomationPeer(Image owner)
            : base(owner)
        {
        }

        protected override bool IsControlElementCore() => false;

        protected override bool IsContentElementCore() => false;

        protected override List<AutomationPeer> GetChildrenCore() => [];
    }
}
