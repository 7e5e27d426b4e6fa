/*
 * Clears the master password box each time the view model raises Activated, so a reopened reset
 * screen starts empty. The handler is attached once, on the first Loaded, and returns a completed
 * task because the event expects one.
 */
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using EvriLix.Application.Utils;
using EvriLix.Core.Extensions;
using EvriLix.Onboarding.MasterPassword.ViewModels;

namespace EvriLix.Onboarding.MasterPassword.Views
{
    public partial class EnterMpToResetRecoveryKeyView
    {
        public EnterMpToResetRecoveryKeyView()
        {
            InitializeComponent();
            Loaded += HookEvents;
        }

        private void HookEvents(object sender, RoutedEventArgs args)
        {
            ((EnterMpToResetRecoveryKeyViewModel) DataContext).Activated +=
                (s, e) =>
                {
                    Dispatcher.InvokeIfNeeded(ClearPassword);
                    return Task.CompletedTask;
                };

            Loaded -= HookEvents;
        }

        private void ClearPassword()
        {
            PwMaster.Clear();
        }
    }
}
