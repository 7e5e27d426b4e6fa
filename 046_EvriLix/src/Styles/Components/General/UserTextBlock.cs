/*
 * Custom WPF control that shows a user's e-mail, status text and initials. Initials is derived
 * rather than entered: the UserEmail change callback recomputes it through GetInitials each time
 * the e-mail changes, overwriting any value set earlier. The static constructor points the default
 * style key at this type, so its look comes from a style keyed by UserTextBlock.
 */
namespace EvriLix.Styles.Components.General
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class UserTextBlock : ContentControl
    {
        public static readonly DependencyProperty UserEmailProperty = DependencyProperty.Register(nameof(UserEmail), typeof(string), typeof(UserTextBlock), new PropertyMetadata(string.Empty, OnUserEmailChanged));
        public static readonly DependencyProperty UserStatusProperty = DependencyProperty.Register(nameof(UserStatus), typeof(string), typeof(UserTextBlock), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty InitialsProperty = DependencyProperty.Register(nameof(Initials), typeof(string), typeof(UserTextBlock), new PropertyMetadata(string.Empty));

        static UserTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserTextBlock), new FrameworkPropertyMetadata(typeof(UserTextBlock)));
        }

        private static void OnUserEmailChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userTextBlock = (UserTextBlock)d;
            userTextBlock.SetValue(InitialsProperty, GetInitials(userTextBlock.UserEmail));
        }

        /// <summary>
        /// Returns the capitalized first letters of the first two dot-separated parts of the e-mail's local part.
        /// </summary>
        /// <returns>If the local part has no dot, returns its first 2 characters capitalized.</returns>
        private static string GetInitials(string userEmail)
        {
            // A null or empty e-mail gives empty initials, which is also the property's default.
            if (string.IsNullOrEmpty(userEmail))
            {
                return string.Empty;
            }

            var atIndex = userEmail.IndexOf('@');
            var parts = (atIndex >= 0 ? userEmail.Substring(0, atIndex) : userEmail).Split('.');

            // Two non-empty leading parts give one letter from each ("john.doe" gives "JD");
            // otherwise up to two letters of the first part are used ("alice" gives "AL", "a"
            // gives "A", ".bob" gives an empty string because the first part is empty).
            return parts.Length > 1 && parts[0].Length > 0 && parts[1].Length > 0
                ? $"{parts[0].Substring(0, 1)}{parts[1].Substring(0, 1)}".ToUpper()
                : parts[0].Substring(0, Math.Min(2, parts[0].Length)).ToUpper();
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
