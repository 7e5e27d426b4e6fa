using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace EvriLix.UIControls.Styles.Controls
{
    /// <summary>
    /// A popup that stays at its placement target while the target's window moves or resizes.
    /// </summary>
    public class StickyPopup : Popup
    {
        private Window _window;

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            _window = PlacementTarget == null ? null : Window.GetWindow(PlacementTarget);
            if (_window != null)
            {
                _window.LocationChanged += OnWindowMoved;
                _window.SizeChanged += OnWindowMoved;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_window != null)
            {
                _window.LocationChanged -= OnWindowMoved;
                _window.SizeChanged -= OnWindowMoved;
                _window = null;
            }
            base.OnClosed(e);
        }

        private void OnWindowMoved(object sender, EventArgs e)
        {
            // A changed offset makes the popup place itself at its target again; the bound value is kept.
            var offset = HorizontalOffset;
            SetCurrentValue(HorizontalOffsetProperty, offset + 1);
            SetCurrentValue(HorizontalOffsetProperty, offset);
        }
    }
}
