/*
 * Attached properties that expose a PasswordBox's text as a bindable Password value. Setting
 * Attach to true hooks PasswordChanged, which copies the box's text into the attached Password
 * with IsUpdating set. IsUpdating stops the property-changed callback from writing the same value
 * back into the box. A Password value set from outside, for example by a binding, is written into
 * the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Themes
{
    public static class PasswordBoxPasswordHelper
    {
        /// <summary>
        /// The default is an empty string, and each change runs OnPasswordPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password",
            typeof(string), typeof(PasswordBoxPasswordHelper), new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach",
            typeof(bool), typeof(PasswordBoxPasswordHelper), new PropertyMetadata(false, OnAttachPropertyChanged));

        /// <summary>
        /// A per-box private flag that is true only while PasswordChanged is copying text into
        /// Password.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxPasswordHelper));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if Password is set on anything other than a PasswordBox.
            PasswordBox passwordBox = (PasswordBox)sender;
            // The handler is removed while writing so that setting Password here does not fire
            // PasswordChanged and re-enter. It is added back afterwards whatever the Attach value.
            passwordBox.PasswordChanged -= PasswordChanged;

            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }

            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void OnAttachPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;

            // Going from true to false unhooks the handler, and going from false to true hooks it.
            // An unchanged value leaves the subscription alone.
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;
            // For example, when the user types "ab", IsUpdating becomes true and SetPassword
            // stores "ab". The callback sees the flag and skips writing back, and then the flag is
            // cleared.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}
