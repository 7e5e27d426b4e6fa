/*
 * Empties the recovery key field's inner input every time the view is unloaded.
 */
using System.Windows;

namespace EvriLix.Onboarding.Recovery.Views
{
	public partial class RecoveryView
	{
		public RecoveryView()
		{
			InitializeComponent();

			Unloaded += RecoveryView_Unloaded;
		}

		private void RecoveryView_Unloaded(object sender, RoutedEventArgs e)
		{
			RecoveryKeyField.InputField.Clear();
		}
	}
}
