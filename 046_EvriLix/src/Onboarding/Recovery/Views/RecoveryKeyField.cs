using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Onboarding.Recovery.Views
{
	public class RecoveryKeyField : ContentControl
	{
		public static readonly DependencyProperty RecoveryKeyProperty = DependencyProperty.Register(
			nameof(RecoveryKey), typeof(byte[]), typeof(RecoveryKeyField),
			new PropertyMetadata(null, (d, e) => ((RecoveryKeyField)d).ShowKey(e.NewValue as byte[])));

		// RecoveryView shows a generated key; EnterRecoveryKeyView sets it false so the typed key becomes RecoveryKey.
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
			nameof(IsReadOnly), typeof(bool), typeof(RecoveryKeyField),
			new PropertyMetadata(true, (d, e) => ((RecoveryKeyField)d).InputField.IsReadOnly = (bool)e.NewValue));

		public RecoveryKeyField()
		{
			InputField = new TextBox { IsReadOnly = true };
			InputField.TextChanged += (s, e) =>
			{
				if (!InputField.IsReadOnly && InputField.Text != KeyText(RecoveryKey))
				{
					RecoveryKey = InputField.Text.Length == 0 ? null : Encoding.ASCII.GetBytes(InputField.Text);
				}
			};
			Content = InputField;
		}

		public byte[] RecoveryKey
		{
			get => (byte[])GetValue(RecoveryKeyProperty);
			set => SetValue(RecoveryKeyProperty, value);
		}

		public bool IsReadOnly
		{
			get => (bool)GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		public TextBox InputField { get; }

		public void Clear() => InputField.Clear();

		private void ShowKey(byte[] key)
		{
			var text = KeyText(key);
			if (InputField.Text != text)
			{
				InputField.Text = text;
			}
		}

		private static string KeyText(byte[] key) => key is null ? string.Empty : Encoding.ASCII.GetString(key);
	}
}
