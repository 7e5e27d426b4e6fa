/*
 * When the banner becomes visible, its title raises a live-region change so that assistive
 * technology announces the banner. Hiding it raises nothing.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI.Feedback.Banner.Views;

public partial class FeedbackBannerView : UserControl
{
    public FeedbackBannerView()
    {
        InitializeComponent();

        IsVisibleChanged += OnIsVisibleChanged;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            BannerTitle.RaiseLiveRegionChanged();
        }
    }
}
