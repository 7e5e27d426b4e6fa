using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace EvriLix.UI.Core;

/// <summary>
/// Card-style button whose automation peer hides its inner content and, when IsExpanded is set,
/// reports an Expand Collapse state.
/// </summary>
public class CardButton : Button
{
    /// <summary>
    /// Drives the button's Expand Collapse automation State. The state is necessary
    /// when <see cref="Button" /> is used to show extra information on detail page,
    /// it is not necessary when the card pressing only a navigation button.
    /// The state indicates whether the button is expanded or collapsed, in cases
    /// when that's meaningful. A null value exposes no Expand Collapse pattern.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
        nameof(IsExpanded),
        typeof(bool?),
        typeof(CardButton),
        new PropertyMetadata(
            defaultValue: null,
            propertyChangedCallback: OnIsExpandedChanged));

    public bool? IsExpanded
    {
        get => (bool?)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // No peer exists until an automation client asks for one, so there is nothing to notify
        // yet and the change is skipped.
        if (UIElementAutomationPeer.FromElement((UIElement)d) is not SingleNodeButtonPeer peer)
        {
            return;
        }

        peer.RaisePropertyChangedEvent(
            ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
            ToState(e.OldValue as bool?),
            ToState(e.NewValue as bool?));
    }

    /// <summary>
    /// Null maps to Collapsed here, but GetPattern hides the pattern entirely for null, so clients
    /// never see that value.
    /// </summary>
    private static ExpandCollapseState ToState(bool? isExpanded)
        => isExpanded != true ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded;

    protected override AutomationPeer OnCreateAutomationPeer()
        => new SingleNodeButtonPeer(this);

    private sealed class SingleNodeButtonPeer : ButtonAutomationPeer, IExpandCollapseProvider
    {
        public SingleNodeButtonPeer(CardButton owner)
            : base(owner)
        {
        }

        private CardButton Card => (CardButton)Owner;

        /// <summary>
        /// Returning no children makes the button one node, so Narrator reads its name instead of
        /// walking every text element inside the card.
        /// </summary>
        protected override System.Collections.Generic.List<AutomationPeer> GetChildrenCore()
            => [];

        public ExpandCollapseState ExpandCollapseState => ToState(Card.IsExpanded);

        /// <summary>
        /// Expand and Collapse only press when the state differs, so a repeated request never
        /// toggles back; with IsExpanded null neither acts.
        /// </summary>
        public void Expand()
        {
            if (Card.IsExpanded == false)
            {
                Press();
            }
        }

        public void Collapse()
        {
            if (Card.IsExpanded == true)
            {
                Press();
            }
        }

        /// <summary>
        /// Goes through Invoke so the Click handler or command decides the new IsExpanded; the peer
        /// never sets it directly.
        /// </summary>
        private void Press()
            => ((IInvokeProvider)this).Invoke();

        public override object? GetPattern(PatternInterface patternInterface)
        {
            // The pattern appears only while IsExpanded has a value; pure navigation cards leave
            // it null and expose just Invoke.
            if (patternInterface == PatternInterface.ExpandCollapse && Card.IsExpanded.HasValue)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }
    }
}
