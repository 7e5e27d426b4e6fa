using System.Windows.Controls;

namespace EvriLix.UI.Feedback.Comment.Views;

/// <summary>
/// Interaction logic for FeedbackThankYouView.xaml
/// </summary>
public partial class FeedbackThankYouView : UserControl
{
    /// <summary>
    /// This type has no code-behind logic beyond loading its XAML.
    /// </summary>
    public FeedbackThankYouView()
    {
        InitializeComponent();
    }
}
