using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriLix.UI.Core;

/// <summary>
///     Base Context Menu button. Items in context menu must be provided by derived class.
/// </summary>
public abstract class ContextMenuButton : IconButton
{
    /// <summary>
    /// Bound by templates to the menu's open state; changes raise expand/collapse automation events
    /// for screen readers.
    /// </summary>
    public static readonly DependencyProperty ContextMenuOpenedProperty =
        DependencyProperty.Register(
            nameof(ContextMenuOpened),
            typeof(bool),
            typeof(ContextMenuButton),
            new PropertyMetadata(false, OnContextMenuOpenedChanged));

    public static readonly DependencyProperty ContextMenuPlacementTargetProperty =
        DependencyProperty.Register(
            nameof(ContextMenuPlacementTarget),
            typeof(UIElement),
            typeof(ContextMenuButton),
            new PropertyMetadata());

    // The context menu opens on MouseDown. If the popup is closed by clicking this same
    // button, its internal light-dismiss handler consumes the MouseDown first, so IsOpen
    // is already false by the time MouseUp fires and the click would re-open the menu
    // (toggling it shut with the first click and open with the second). Track the recent
    // close so the paired MouseUp is swallowed instead of re-opening the menu.
    private const long DismissReopenGuardMilliseconds = 150;
    private long _menuClosedTicks;
    private bool _suppressReopen;

    // The context menu is opened on key up of Enter/Space. Track the key down on this
    // button so a stray key up (when focus jumped to the popup, whose content fires its
    // own toggle on key up) cannot toggle the menu again and immediately dismiss it.
    private bool _keyPressedOnButton;

    protected ContextMenuButton()
    {
        // Defaults to placing the menu against this button; templates or callers may point it at
        // another element.
        ContextMenuPlacementTarget = this;
    }

    public bool ContextMenuOpened
    {
        get => (bool)GetValue(ContextMenuOpenedProperty);
        set => SetValue(ContextMenuOpenedProperty, value);
    }

    public UIElement ContextMenuPlacementTarget
    {
        get => (UIElement)GetValue(ContextMenuPlacementTargetProperty);
        set => SetValue(ContextMenuPlacementTargetProperty, value);
    }

    private static void OnContextMenuOpenedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (ContextMenuButton)d;

        if (e.NewValue is false)
        {
            // Records when the menu closed so a mouse press shortly after can be recognised as the
            // dismissing click.
            button._menuClosedTicks = Environment.TickCount64;
        }

        button.NotifyExpandCollapseStateChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    private void NotifyExpandCollapseStateChanged(bool wasOpen, bool isOpen)
    {
        // Raises nothing unless this button's own peer has been created, meaning no automation
        // client is listening.
        if (UIElementAutomationPeer.FromElement(this) is not ExpandableButtonPeer peer) return;

        peer.RaisePropertyChangedEvent(ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
            ToState(wasOpen), ToState(isOpen));
    }

    /// <summary>
    /// Reports the button as expandable so screen readers announce the open/closed menu state and
    /// can open or close it.
    /// </summary>
    protected class ExpandableButtonPeer(ContextMenuButton owner) : ButtonAutomationPeer(owner),
        IInvokeProvider,
        IExpandCollapseProvider
    {
        private ContextMenuButton Button => (ContextMenuButton)Owner;

        public ExpandCollapseState ExpandCollapseState => ToState(Button.ContextMenuOpened);

        public void Expand()
        {
            SetMenuOpen(true);
        }

        public void Collapse()
        {
            SetMenuOpen(false);
        }

        public void Invoke()
        {
            Toggle();
        }

        private void SetMenuOpen(bool open)
        {
            // Deferred through the dispatcher so the state changes after the automation call
            // returns rather than while the client is still inside it.
            Button.Dispatcher.BeginInvoke(() => Button.ContextMenuOpened = open);
        }

        private void Toggle()
        {
            Button.Dispatcher.BeginInvoke(() => Button.ContextMenuOpened = !Button.ContextMenuOpened);
        }

        public override object? GetPattern(PatternInterface patternInterface)
        {
            // Answers both Invoke and ExpandCollapse with this peer; other patterns fall back to
            // the button peer.
            return patternInterface is PatternInterface.Invoke or PatternInterface.ExpandCollapse
                ? this
                : base.GetPattern(patternInterface);
        }
    }

    private static ExpandCollapseState ToState(bool isOpen)
    {
        return isOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new ExpandableButtonPeer(this);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // A press within 150 ms of closing is treated as the click that dismissed the menu, so its
        // paired MouseUp is ignored.
        if (Environment.TickCount64 - _menuClosedTicks < DismissReopenGuardMilliseconds) _suppressReopen = true;
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Always handled so the base Button does not raise Click or run its Command; the menu
        // toggle stands in for a click.
        e.Handled = true; // prevent dummy button

        if (_suppressReopen)
        {
            _suppressReopen = false;
            // Releases the capture the base MouseDown took, since the base MouseUp that would
            // release it is skipped here.
            if (IsMouseCaptured) ReleaseMouseCapture();
            return;
        }

        // Any other completed click flips the menu open or closed.
        ContextMenuOpened = !ContextMenuOpened;
    }

    // Open/close the context menu from the keyboard. It opens/closes on key up of Enter
    // or Space (not key down) so that dismissing it with Escape — which focuses the
    // button before the popup closes — cannot immediately re-open it from the stray
    // Enter/Space key up.
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key is Key.Space or Key.Enter) _keyPressedOnButton = true;
        base.OnKeyDown(e);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        if (e.Key is Key.Space or Key.Enter)
        {
            e.Handled = true;
            // A key up with no matching key down on this button, such as one carried over from the
            // popup, is swallowed without toggling.
            if (!_keyPressedOnButton) return;

            _keyPressedOnButton = false;
            ContextMenuOpened = !ContextMenuOpened;
        }
        else if (e.Key == Key.Escape && ContextMenuOpened)
        {
            // Escape closes an open menu from the button; while closed it falls through to the
            // base handler.
            ContextMenuOpened = false;
            e.Handled = true;
        }
        else
        {
            base.OnKeyUp(e);
        }
    }
}
