/*
 * Adds a Caps Lock warning and a password-length value to a PasswordBox through attached
 * properties. Setting IsMonitoring to true on a PasswordBox subscribes the static handlers to its
 * password, focus and key-up events, and setting it to false removes them. Objects that are not
 * PasswordBoxes are ignored. The focus and key handlers all go through UpdateCapsLockWarning,
 * which shows or collapses the first Image in the box's visual tree. The PasswordChanged handler
 * stores only the password's length in the PasswordLength attached property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security;
using System.Linq;
using EvriLix.Application.Utils;

namespace EvriLix.Onboarding.MasterPassword
{
    public class PasswordBoxMonitor : DependencyObject
    {
        public static readonly DependencyProperty IsMonitoringProperty =
            DependencyProperty.RegisterAttached("IsMonitoring", typeof(bool), typeof(PasswordBoxMonitor), new UIPropertyMetadata(false, OnIsMonitoringChanged));

        public static bool GetIsMonitoring(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMonitoringProperty);
        }

        public static void SetIsMonitoring(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMonitoringProperty, value);
        }

        public static void PreviewKeyUp(object sender, KeyEventArgs e)
        {
            UpdateCapsLockWarning(sender as DependencyObject, false);
        }

        public static void GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateCapsLockWarning(sender as DependencyObject, false);
        }

        public static void LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateCapsLockWarning(sender as DependencyObject, true);
        }

        /// <summary>
        /// Returns without change if the sender is not a PasswordBox or its visual tree holds no
        /// Image, so the warning needs an Image in the box's template. A true hidden argument, used
        /// on focus loss, collapses the image without reading the keyboard.
        /// </summary>
        public static void UpdateCapsLockWarning(DependencyObject sender, bool hidden = false)
        {
            if (!(sender is PasswordBox pb))
                return;

            var image = VisualTreeElementsHelper.FindVisualChildren<Image>(pb).FirstOrDefault();

            if (image is null)
                return;

            if (hidden)
            {
                image.Visibility = Visibility.Collapsed;
                return;
            }

            // Only a state equal to Toggled shows the warning; every other state, including None,
            // collapses it.
            var capsLockState = Keyboard.GetKeyStates(Key.Capital);

            switch (capsLockState)
            {
                case KeyStates.Toggled:
                    image.Visibility = Visibility.Visible;
                    break;

                default:
                    image.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Defaults to 0 until the first PasswordChanged event stores a length.
        /// </summary>
        public static readonly DependencyProperty PasswordLengthProperty =
            DependencyProperty.RegisterAttached("PasswordLength", typeof(int), typeof(PasswordBoxMonitor), new UIPropertyMetadata(0));

        public static int GetPasswordLength(DependencyObject obj)
        {
            return (int)obj.GetValue(PasswordLengthProperty);
        }

        public static void SetPasswordLength(DependencyObject obj, int value)
        {
            obj.SetValue(PasswordLengthProperty, value);
        }

        /// <summary>
        /// Because the handlers are static and shared, removing them on false undoes exactly the
        /// subscriptions added on true.
        /// </summary>
        private static void OnIsMonitoringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PasswordBox pb)
            {
                if ((bool)e.NewValue)
                {
                    pb.PasswordChanged += PasswordChanged;
                    pb.GotKeyboardFocus += GotKeyboardFocus;
                    pb.LostKeyboardFocus += LostKeyboardFocus;
                    pb.PreviewKeyUp += PreviewKeyUp;
                }
                else
                {
                    pb.PasswordChanged -= PasswordChanged;
                    pb.GotKeyboardFocus -= GotKeyboardFocus;
                    pb.LostKeyboardFocus -= LostKeyboardFocus;
                    pb.PreviewKeyUp -= PreviewKeyUp;
                }
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox pb)
            {
                // The SecureString copy is disposed as soon as its length is read, so no password
                // text is kept here.
                using (SecureString ss = pb.SecurePassword)
                {
                    SetPasswordLength(pb, ss.Length);
                }
            }
        }
    }

}
