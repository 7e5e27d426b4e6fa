/*
 * Clears both password boxes whenever the create/reset view model deactivates. The handler is
 * attached on the first Loaded event, when DataContext holds a CreateMasterPasswordViewModel, and
 * then unhooks itself so it is attached only once. Clearing is marshalled onto the view's
 * dispatcher.
 */
using Caliburn.Micro;
using EvriLix.Application.Utils;
using EvriLix.Core.Extensions;
using EvriLix.Onboarding.MasterPassword.ViewModels;
using System.Threading.Tasks;
using System.Windows;

namespace EvriLix.Onboarding.MasterPassword.Views
{
	public partial class CreateMasterPasswordView
	{
		public CreateMasterPasswordView()
		{
			InitializeComponent();

			Loaded += HookEvents;
		}

		private void HookEvents(object sender, RoutedEventArgs args)
		{
			((CreateMasterPasswordViewModel)DataContext).Deactivated += CreateMasterPasswordView_Deactivated;

			Loaded -= HookEvents;
		}

		private Task CreateMasterPasswordView_Deactivated(object sender, DeactivationEventArgs e)
		{
			Dispatcher.InvokeIfNeeded(ClearPw);

			return Task.CompletedTask;
		}

		private void ClearPw()
		{
			PwMaster.Clear();
			PwConfirmationBox.Clear();
		}

	}
}
