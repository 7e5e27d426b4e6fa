using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.Core;

/// <summary>
/// An ItemsControl that emits no UIA elements of its own. When the ItemsSource
/// contains <see cref="PassthroughContentPresenter" />,  their peer just forwards its owned
/// <see cref="UIElement" />'s peer, skipping over the ItemsControl desktop automation tree.
/// Other items are wrapped in a <see cref="PassthroughContentPresenter" /> as their items container.
/// </summary>
public class NarratorSkippingItemsControl : ItemsControl
{
    /// <summary>
    /// Items that are already PassthroughContentPresenter are used directly; anything else gets one
    /// from GetContainerForItemOverride.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item)
        => item is PassthroughContentPresenter || base.IsItemItsOwnContainerOverride(item);

    protected override DependencyObject GetContainerForItemOverride()
        => new PassthroughContentPresenter();
}
