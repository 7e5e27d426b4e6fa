/*
 * Lets the view model close this window: Close is attached to its CloseRequested event on load and
 * detached again when the window closes.
 */
using System.Windows;

using EvriLix.UI.Feedback.Comment.ViewModels;

namespace EvriLix.UI.Feedback.Comment.Views;

/// <summary>
/// Interaction logic for FeedbackCommentView.xaml
/// </summary>
public partial class FeedbackCommentView : Window
{
    public FeedbackCommentView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Closed += OnClosed;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Only a view model already set as DataContext when Loaded fires gets hooked up; one
        // assigned later never closes the window.
        if (DataContext is FeedbackCommentViewModel vm)
        {
            vm.CloseRequested += Close;
        }
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        if (DataContext is FeedbackCommentViewModel vm)
        {
            vm.CloseRequested -= Close;
        }
    }
}
