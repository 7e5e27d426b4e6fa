/*
 * Defines a text box for a single share entry, with a bindable Watermark string that defaults to
 * empty and gets its look from its own default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.ShareUI.Styles.Components
{
    public class ShareItemInput : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(
                nameof(Watermark),
                typeof(string),
                typeof(ShareItemInput),
                new PropertyMetadata(string.Empty));

        static ShareItemInput()
        {
            // WPF then takes the default template from a style keyed to ShareItemInput rather than
            // the one for TextBox.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ShareItemInput),
                new FrameworkPropertyMetadata(typeof(ShareItemInput)));
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }
    }
}
