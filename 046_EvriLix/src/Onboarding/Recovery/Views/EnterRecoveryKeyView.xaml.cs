/*
 * Empties the recovery key field every time the view is unloaded.
 */
using System.Windows;

namespace EvriLix.Onboarding.Recovery.Views
{
	public partial class EnterRecoveryKeyView
	{
		public EnterRecoveryKeyView()
		{
			InitializeComponent();

			Unloaded += RecoveryView_Unloaded;
		}

		private void RecoveryView_Unloaded(object sender, RoutedEventArgs e)
		{
			RecoveryKeyField.Clear();
		}
	}
}
