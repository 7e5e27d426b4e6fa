// Stand-in for DevExpress WPF's editors (DevExpress.Xpf.Editors; a commercial library that no registry serves):
// the track bar and the text-trimming state of a TextBlock, written from their callers.
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Editors
{
    /// <summary>A slider for picking a value in a range.</summary>
    public class TrackBarEdit : Slider
    {
    }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public static class TextBlockService
    {
        public static readonly DependencyProperty IsTextTrimmedProperty =
            DependencyProperty.RegisterAttached("IsTextTrimmed", typeof(bool), typeof(TextBlockService));

        public static bool GetIsTextTrimmed(DependencyObject d) => (bool)d.GetValue(IsTextTrimmedProperty);

        /// <summary>
        /// Sets IsTextTrimmed: whether the text, laid out in one line, is wider than the room the TextBlock has.
        /// With measure, a TextBlock not laid out yet is measured first; with onlyIfTrimming, a TextBlock that
        /// does not trim its text is left as it is.
        /// </summary>
        public static void UpdateIsTextTrimmed(TextBlock textBlock, bool measure, bool onlyIfTrimming)
        {
            if (onlyIfTrimming && textBlock.TextTrimming == TextTrimming.None)
                return;
            if (measure && !textBlock.IsMeasureValid)
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var text = new FormattedText(
                textBlock.Text ?? string.Empty,
                CultureInfo.CurrentCulture,
                textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                Brushes.Black,
                VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
            var room = textBlock.ActualWidth - textBlock.Padding.Left - textBlock.Padding.Right;
            textBlock.SetValue(IsTextTrimmedProperty, room > 0 && text.WidthIncludingTrailingWhitespace > room);
        }
    }
}
