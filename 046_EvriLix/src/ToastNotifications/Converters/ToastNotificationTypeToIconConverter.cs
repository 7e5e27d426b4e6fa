/*
 * Maps a toast notification's result to the icon shown with it by turning a resource image into an
 * image source; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EvriLix.Data.Client.Enums;
using EvriLix.SystemBase.Extensions;

namespace EvriLix.ToastNotifications.Converters
{
    [ValueConversion(typeof(string), typeof(System.Windows.Visibility))]
    public class ToastNotificationTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Success, Warning and Failure each get their own icon. Any other enum value, a null,
            // or a value of another type falls through to the generic error icon.
            if (value is ToastNotificationResult result)
            {
                switch (result)
                {
                    case ToastNotificationResult.Success:
                        return SharedResources.Properties.Resources.synced_2x.ToImageSource();
                    case ToastNotificationResult.Warning:
                        return Properties.Resources.InfoHoverYellow.ToImageSource();
                    case ToastNotificationResult.Failure:
                        return Properties.Resources.alert_2x.ToImageSource();
                }
            }

            return Properties.Resources.RoundError.ToImageSource();
        }

        /// <summary>
        /// Throws on any back conversion, so bindings must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new InvalidOperationException($"{nameof(ToastNotificationTypeToIconConverter)} can only be used OneWay.");
    }
}
