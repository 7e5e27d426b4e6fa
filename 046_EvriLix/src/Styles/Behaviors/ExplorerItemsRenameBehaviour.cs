/*
 * Extends the rename focus behavior for text boxes inside DevExpress grid cards. When the box
 * becomes visible, it makes the card's row the grid's current item if none is set and lifts the
 * card to z-index 9999. When the box is hidden, the card drops back to 1. The base class's
 * focus-and-select handler still runs, since base.OnAttached subscribes it too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;

namespace EvriLix.Styles.Behaviors
{
    public class ExplorerItemsRenameBehaviour : FocusTextBoxOnRenameBehaviour
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;
            AssociatedObject.LayoutUpdated += AssociatedObject_LayoutUpdated;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.IsVisibleChanged -= AssociatedObject_IsVisibleChanged;
            AssociatedObject.LayoutUpdated -= AssociatedObject_LayoutUpdated;
        }

        private void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The card lookup happens before the visibility test because both branches use it.
            var card = AssociatedObject.FindElementByTypeInParents<GridCard>();

            if ((bool)e.NewValue == true)
            {
                var control = AssociatedObject.FindElementByTypeInParents<GridControl>();
                // The current item is only set when the grid has none, so an existing selection is
                // kept.
                if (control != null && card != null && control.CurrentItem == null)
                    control.CurrentItem = ((CardData)card.DataContext).Row;

                card?.SetZIndex(9999);
            }
            else
            {
                card?.SetZIndex(1);
            }
        }

        /// <summary>
        /// Layout passes can happen while the box stays visible; this raises the card again to 9999
        /// on each pass during which the box is shown.
        /// </summary>
        private void AssociatedObject_LayoutUpdated(object sender, EventArgs e)
        {
            if (!(AssociatedObject is TextBox textbox))
                return;

            if (!textbox.IsVisible)
                return;

            var card = AssociatedObject.FindElementByTypeInParents<GridCard>();

            if (card == null)
                return;

            card.SetZIndex(9999);
        }
    }
}
