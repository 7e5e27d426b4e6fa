using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvriLix.UI.Core;

public partial class InfiniteLoader : UserControl
{
    public InfiniteLoader()
    {
        InitializeComponent();
        // The animation starts on Loaded, once the bar and its container have a size.
        Loaded += AnimateProgressBar;
    }

    /// <summary>
    /// Sweeps a bar a third of the control's width from beyond its left edge to beyond its right edge, again and again.
    /// </summary>
    private void AnimateProgressBar(object sender, RoutedEventArgs e)
    {
        var width = FullBar.ActualWidth;
        ProgressBar.Width = width / 3;
        var shift = new TranslateTransform();
        ProgressBar.RenderTransform = shift;
        var sweep = new DoubleAnimation(-width / 3, width, new Duration(TimeSpan.FromSeconds(1.5)))
        {
            RepeatBehavior = RepeatBehavior.Forever
        };
        shift.BeginAnimation(TranslateTransform.XProperty, sweep);
    }
}
