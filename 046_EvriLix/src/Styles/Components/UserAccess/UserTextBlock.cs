/*
 * A WPF content control that holds a user's email, status text, share permission and locker and
 * activity flags as bindable dependency properties for its default style. Setting the email runs a
 * change callback that derives initials through an extension method and stores them in the
 * Initials property, so templates can bind to the initials instead of working them out.
 */
using EvriLix.Core.Extensions;
using EvriLix.ShareUI.Enums;
using EvriLix.UserAccess.Enums;
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.UserAccess
{
	public class UserTextBlock : ContentControl
	{
		public static readonly DependencyProperty UserEmailProperty = DependencyProperty.Register(nameof(UserEmail), typeof(string), typeof(UserTextBlock),
			new PropertyMetadata(string.Empty, OnUserEmailChanged));

		public static readonly DependencyProperty IsCloudLockerProperty = DependencyProperty.Register(nameof(IsCloudLocker), typeof(bool), typeof(UserTextBlock),
		new PropertyMetadata(false));

		/// <summary>
		/// Registered without metadata, so until set, ShareStatus holds the enum's default value,
		/// the member equal to zero.
		/// </summary>
		public static readonly DependencyProperty ShareStatusProperty = DependencyProperty.Register(nameof(ShareStatus), typeof(SharePermission), typeof(UserTextBlock));

		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(UserTextBlock), new PropertyMetadata(false));

		public static readonly DependencyProperty UserStatusProperty =
			DependencyProperty.Register(nameof(UserStatus), typeof(string), typeof(UserTextBlock),
			new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty InitialsProperty = DependencyProperty.Register(nameof(Initials), typeof(string), typeof(UserTextBlock), new PropertyMetadata(string.Empty));

		/// <summary>
		/// WPF runs this callback only when UserEmail really changes value; the empty default never
		/// triggers it, so Initials stays empty until an email is assigned.
		/// </summary>
		private static void OnUserEmailChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var userTextBlock = (UserTextBlock)d;
			// The initials are written through SetValue on InitialsProperty, and each later email
			// change replaces them.
			userTextBlock.SetValue(InitialsProperty, userTextBlock.UserEmail.GetUserInitials());
		}

		static UserTextBlock()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(UserTextBlock), new FrameworkPropertyMetadata(typeof(UserTextBlock)));
		}

		public bool IsCloudLocker {
			get { return (bool)GetValue(IsCloudLockerProperty); }
			set { SetValue(IsCloudLockerProperty, value); }
		}

		public SharePermission ShareStatus {
			get { return (SharePermission)GetValue(ShareStatusProperty); }
			set { SetValue(ShareStatusProperty, value); }
		}

		public bool IsActive {
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		public string UserEmail {
			get { return (string)GetValue(UserEmailProperty); }
			set { SetValue(UserEmailProperty, value); }
		}

		public string UserStatus {
			get { return (string)GetValue(UserStatusProperty); }
			set { SetValue(UserStatusProperty, value); }
		}

		/// <summary>
		/// Initials can also be set directly, but a value set here only lasts until UserEmail next
		/// changes.
		/// </summary>
		public string Initials {
			get { return (string)GetValue(InitialsProperty); }
			set { SetValue(InitialsProperty, value); }
		}
	}
}
