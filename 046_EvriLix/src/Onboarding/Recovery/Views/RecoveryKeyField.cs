using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Onboarding.Recovery.Views
{
	/// <summary>
	/// The recovery key as RecoveryView shows it: a read-only text box (InputField) holding the key's characters, which the
	/// view model selects and copies and the view clears when it unloads.
	/// </summary>
	public class RecoveryKeyField : ContentControl
	{
		public static readonly DependencyProperty RecoveryKeyProperty = DependencyProperty.Register(
			nameof(RecoveryKey), typeof(byte[]), typeof(RecoveryKeyField),
			new PropertyMetadata(null, (d, e) => ((RecoveryKeyField)d).InputField.Text =
				e.NewValue is byte[] key ? Encoding.ASCII.GetString(key) : string.Empty));

		public RecoveryKeyField()
		{
			InputField = new TextBox { IsReadOnly = true };
			Content = InputField;
		}

		public byte[] RecoveryKey
		{
			get => (byte[])GetValue(RecoveryKeyProperty);
			set => SetValue(RecoveryKeyProperty, value);
		}

		public TextBox InputField { get; }
	}
}
