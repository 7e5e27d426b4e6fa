/*
 * Defines an items control for entering shares, with a bindable Watermark string that defaults to
 * empty and gets its look from its own default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.ShareUI.Styles.Components
{
    public class ShareInput : ItemsControl
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(
                nameof(Watermark),
                typeof(string),
                typeof(ShareInput),
                new PropertyMetadata(string.Empty));

        static ShareInput()
        {
            // WPF then takes the default template from a style keyed to ShareInput rather than the
            // one for ItemsControl.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ShareInput),
                new FrameworkPropertyMetadata(typeof(ShareInput)));
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }
    }
}
