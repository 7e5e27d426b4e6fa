using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Helpers;
using Microsoft.Xaml.Behaviors;

namespace EvriLix.ShareUI.Behaviors;

// We need to trigger this behavior to eagerly update the trimmed text state
// This allows the correct text to get rendered on first loaded
public class EagerlyUpdateTrimmedStateBehavior : Behavior<TextBlock>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += OnTextBlockLoaded;
    }
    
    protected override void OnDetaching()
    {
        AssociatedObject.Loaded -= OnTextBlockLoaded;
        base.OnDetaching();
    }

    private void OnTextBlockLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribes on first load, so the update runs once even if the TextBlock is loaded
        // again.
        AssociatedObject.Loaded -= OnTextBlockLoaded;
        TextBlockService.UpdateIsTextTrimmed(AssociatedObject, true, true);
    }
}
