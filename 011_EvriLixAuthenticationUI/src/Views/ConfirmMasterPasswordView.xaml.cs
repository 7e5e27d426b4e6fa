/*
 * Code-behind for the confirm-master-password window: it focuses the password box whenever the
 * box's visibility changes and clears the box whenever the window is hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriLix.Application.Utils;
using EvriLix.Core.Extensions;
using EvriLix.UIControls.Windows;

namespace EvriLix.AuthenticationUI.Views
{
    public partial class ConfirmMasterPasswordView : DialogWindow
    {
        public ConfirmMasterPasswordView()
        {
            InitializeComponent();

            Loaded += HookEvents;
        }

        private void HookEvents(object sender, RoutedEventArgs args)
        {
            IsVisibleChanged += ConfirmMasterPasswordView_IsVisibleChanged;
            // Unsubscribes itself so the visibility handlers are attached only on the first Loaded
            // event, not again on later ones.
            Loaded -= HookEvents;

            PwMaster.IsVisibleChanged += PwMaster_IsVisibleChanged;
        }

        private void PwMaster_IsVisibleChanged(
            object sender,
            DependencyPropertyChangedEventArgs e
        )
        {
            // InvokeIfNeeded runs FocusPasswordBox through the window's Dispatcher. Both Focus and
            // Keyboard.Focus are called so the box gets logical and keyboard focus.
            Dispatcher.InvokeIfNeeded(FocusPasswordBox);
        }

        private void FocusPasswordBox()
        {
            PwMaster.Focus();
            Keyboard.Focus(PwMaster);
        }

        private void ConfirmMasterPasswordView_IsVisibleChanged(
            object sender,
            DependencyPropertyChangedEventArgs e
        )
        {
            if (!(bool)e.NewValue)
            {
                // Only a change to hidden clears the box, so a reused dialog reopens with an empty
                // password field.
                ClearPassword();
            }
        }

        private void ClearPassword()
        {
            PwMaster.Clear();
        }
    }
}
