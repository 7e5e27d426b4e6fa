/*
 * Replaces a ScrollViewer's wheel scrolling with a short eased animation. When IsEnabled is true,
 * each PreviewMouseWheel is intercepted and turned into a target vertical offset. The private
 * TargetOffset property is animated from the current offset to that target over 180 ms. Its change
 * callback pushes every animated value into ScrollToVerticalOffset. Only vertical scrolling is
 * affected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace EvriLix.UI.Core;

public static class SmoothScrollBehavior
{
    // Scroll speed multiplier
    public static readonly DependencyProperty WheelMultiplierProperty =
        DependencyProperty.RegisterAttached(
            "WheelMultiplier",
            typeof(double),
            typeof(SmoothScrollBehavior),
            new PropertyMetadata(0.5));

    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(SmoothScrollBehavior),
            new PropertyMetadata(false, OnIsEnabledChanged));

    /// <summary>
    /// TargetOffset exists only to be animated. Its change callback is what actually moves the
    /// viewer on each animation frame.
    /// </summary>
    private static readonly DependencyProperty TargetOffsetProperty =
        DependencyProperty.RegisterAttached(
            "TargetOffset",
            typeof(double),
            typeof(SmoothScrollBehavior),
            new PropertyMetadata(new PropertyChangedCallback(OnTargetOffsetChanged)));

    public static bool GetIsEnabled(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsEnabledProperty);
    }

    public static void SetIsEnabled(DependencyObject obj, bool value)
    {
        obj.SetValue(IsEnabledProperty, value);
    }

    public static double GetWheelMultiplier(DependencyObject obj)
    {
        return (double)obj.GetValue(WheelMultiplierProperty);
    }

    public static void SetWheelMultiplier(DependencyObject obj, double value)
    {
        obj.SetValue(WheelMultiplierProperty, value);
    }

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ScrollViewer sv) return;

        if ((bool)e.NewValue)
        {
            sv.PreviewMouseWheel += OnPreviewMouseWheel;
        }
        else
        {
            sv.PreviewMouseWheel -= OnPreviewMouseWheel;
            // Clearing the animation stops any scroll still in progress once the behavior is
            // turned off.
            sv.BeginAnimation(TargetOffsetProperty, null);
        }
    }

    private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (sender is not ScrollViewer sv) return;
        // Marking the preview event handled stops the ScrollViewer's built-in wheel scrolling, so
        // only the animation moves the content.
        e.Handled = true;

        var multiplier = GetWheelMultiplier(sv);
        // Each animation starts from the live offset, not the previous target. A wheel notch that
        // arrives mid-animation therefore continues from wherever the scroll currently is.
        var startOffset = sv.VerticalOffset;
        // Take an offset of 100 and one downward notch, with Delta = -120 and the default
        // multiplier of 0.5. The target is 100 + 60 = 160. An upward notch from 40 would give -20,
        // which is clamped to 0. Targets are also clamped to ScrollableHeight.
        var targetOffset = Math.Clamp(startOffset - e.Delta * multiplier, 0, sv.ScrollableHeight);

        sv.BeginAnimation(TargetOffsetProperty, null);

        var animation = new DoubleAnimation(startOffset, targetOffset, TimeSpan.FromMilliseconds(180))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        // CubicEase in EaseOut mode moves fast at first and slows near the target.
        sv.BeginAnimation(TargetOffsetProperty, animation);
    }

    private static void OnTargetOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ScrollViewer sv) return;
        // This runs for every animated value, so the viewer tracks the animation frame by frame.
        sv.ScrollToVerticalOffset((double)e.NewValue);
    }
}
