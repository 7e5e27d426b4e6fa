/*
 * Holds the display state of one user entry as bindable dependency properties: email, status,
 * whether the user is active and whether the locker is in the cloud. The only logic is the
 * UserEmail change callback, which derives Initials from the email through the GetUserInitials
 * extension. Initials is rewritten each time the email changes, so a template can show it without
 * computing it. The look comes from a default style keyed to the type.
 */
using System.Windows;
using System.Windows.Controls;

using EvriLix.UIControls.Extensions;

namespace EvriLix.UIControls.Styles.Components.UserAccess
{
    public class UserTextBlock : ContentControl
    {
        /// <summary>
        /// Registers OnUserEmailChanged as the change callback, which is the only place Initials is
        /// derived.
        /// </summary>
        public static readonly DependencyProperty UserEmailProperty = DependencyProperty.Register("UserEmail", typeof(string), typeof(UserTextBlock), new PropertyMetadata(string.Empty, OnUserEmailChanged));
        public static readonly DependencyProperty IsCloudLockerProperty = DependencyProperty.Register("IsCloudLocker", typeof(bool), typeof(UserTextBlock), new PropertyMetadata(false));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(UserTextBlock), new PropertyMetadata(false));
        public static readonly DependencyProperty UserStatusProperty = DependencyProperty.Register("UserStatus", typeof(string), typeof(UserTextBlock), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Initials can be set directly, but any later change of UserEmail replaces whatever was
        /// set.
        /// </summary>
        public static readonly DependencyProperty InitialsProperty = DependencyProperty.Register("Initials", typeof(string), typeof(UserTextBlock), new PropertyMetadata(string.Empty));

        static UserTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserTextBlock), new FrameworkPropertyMetadata(typeof(UserTextBlock)));
        }

        private static void OnUserEmailChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserTextBlock control = (UserTextBlock)d;
            // WPF calls this only when the value really changes, so the default empty email never
            // reaches it. Initials therefore keeps its own empty default until an email different
            // from the current one is assigned.
            control.SetValue(InitialsProperty, control.UserEmail.GetUserInitials());
        }

        public bool IsCloudLocker
        {
            get => (bool)GetValue(IsCloudLockerProperty);
            set => SetValue(IsCloudLockerProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public string UserEmail
        {
            get => (string)GetValue(UserEmailProperty);
            set => SetValue(UserEmailProperty, value);
        }

        public string UserStatus
        {
            get => (string)GetValue(UserStatusProperty);
            set => SetValue(UserStatusProperty, value);
        }

        public string Initials
        {
            get => (string)GetValue(InitialsProperty);
            set => SetValue(InitialsProperty, value);
        }
    }
}
