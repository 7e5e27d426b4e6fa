/*
 * Defines a Watermark string attached property for use in markup; no default is given, so an unset
 * value reads as null.
 */
using System.Windows;

namespace EvriLix.Styles.Helpers
{
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(PasswordBoxHelper));

        public static string GetWatermark(DependencyObject dp)
        {
            return (string)dp.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject dp, string value)
        {
            dp.SetValue(WatermarkProperty, value);
        }

    }
}
