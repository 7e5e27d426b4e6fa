/*
 * An attached property that lets a Hyperlink run its command when Space is pressed. Setting the
 * property to true subscribes a PreviewKeyDown handler, and setting it to false removes that
 * handler. Elements that are not Hyperlinks are ignored.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace EvriLix.UI.Core;

public static class HyperlinkSpaceBehavior
{
    public static readonly DependencyProperty ActivateOnSpaceProperty =
        DependencyProperty.RegisterAttached(
            "ActivateOnSpace",
            typeof(bool),
            typeof(HyperlinkSpaceBehavior),
            new PropertyMetadata(false, OnActivateOnSpaceChanged));

    public static void SetActivateOnSpace(DependencyObject element, bool value)
    {
        element.SetValue(ActivateOnSpaceProperty, value);
    }

    public static bool GetActivateOnSpace(DependencyObject element)
    {
        return (bool)element.GetValue(ActivateOnSpaceProperty);
    }

    private static void OnActivateOnSpaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Hyperlink h) return;

        // The callback fires only on real value changes, so setting true twice cannot add the
        // handler twice.
        if (e.NewValue is true)
            h.PreviewKeyDown += OnPreviewKeyDown;
        else
            h.PreviewKeyDown -= OnPreviewKeyDown;
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Space || sender is not Hyperlink h) return;

        // Space is consumed even when there is no command or CanExecute is false, so no later
        // handler sees this key.
        e.Handled = true;
        // Fire the command directly (so we don't rely on space triggering internally)
        if (h.Command?.CanExecute(h.CommandParameter) == true)
            h.Command.Execute(h.CommandParameter);
    }
}
