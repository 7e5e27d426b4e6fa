using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Melranex.SecureData;
using EvriLix.Core.Functional;
using EvriLix.Resources;
using UIComponents.Screens;
using UIComponents.Windows.Models;

namespace UIComponents.Windows
{
    /// <summary>
    /// The tray menu: a hidden window that opens the menu at the mouse, with the sync status and
    /// quota on top and, while the key chain is locked, the master password box that unlocks it.
    /// </summary>
    public class SystrayMainWindow : Window
    {
        private readonly Func<SecureValue, Task<Result>> _onPasswordEntered;
        private readonly ContextMenu _menu = new ContextMenu { Placement = PlacementMode.MousePoint };
        private readonly EnterMpToResetRecoveryView _passwordView = new EnterMpToResetRecoveryView();
        private readonly TextBlock _passwordError = new TextBlock { Foreground = Brushes.Red, Visibility = Visibility.Collapsed };

        public event EventHandler ForgotPasswordRequest;

        public SystrayMainWindow(Func<SecureValue, Task<Result>> onPasswordEntered)
        {
            _onPasswordEntered = onPasswordEntered;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            Width = 0;
            Height = 0;
            Topmost = true;

            _passwordView.Submitted += OnPasswordSubmitted;
            _menu.Closed += (s, e) => Hide();
        }

        public void InitializeContextMenu(MainMenuInfo menuInfo)
        {
            Fill(menuInfo);
        }

        public void ShowMenu(MainMenuInfo menuInfo)
        {
            Fill(menuInfo);
            // The shown window holds the focus, so the menu closes on a click elsewhere.
            Show();
            Activate();
            _menu.IsOpen = true;
        }

        public void TryClose()
        {
            _menu.IsOpen = false;
            Close();
        }

        private void Fill(MainMenuInfo menuInfo)
        {
            _menu.Items.Clear();

            if (menuInfo.IsHeaderInformationAllowed)
            {
                _menu.Items.Add(new System.Windows.Controls.MenuItem { Header = menuInfo.SyncStatusText, IsEnabled = false });
                _menu.Items.Add(new System.Windows.Controls.MenuItem { Header = menuInfo.QuotaText, IsEnabled = false });
                _menu.Items.Add(new Separator());
            }

            if (!menuInfo.IsKeyChainUnlocked)
            {
                AddPasswordItems();
            }

            foreach (var menuItem in menuInfo.MenuItems)
            {
                _menu.Items.Add(Create(menuItem));
            }
        }

        private void AddPasswordItems()
        {
            DetachFromMenu(_passwordView);
            DetachFromMenu(_passwordError);
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = Translations.PasswordInputLabel });
            panel.Children.Add(_passwordView);
            panel.Children.Add(_passwordError);
            _menu.Items.Add(new System.Windows.Controls.MenuItem { Header = panel, StaysOpenOnClick = true });

            var forgotPassword = new System.Windows.Controls.MenuItem { Header = Translations.ForgotPasswordLabel };
            forgotPassword.Click += (s, e) => ForgotPasswordRequest?.Invoke(this, EventArgs.Empty);
            _menu.Items.Add(forgotPassword);
            _menu.Items.Add(new Separator());
        }

        private static void DetachFromMenu(FrameworkElement element)
        {
            (element.Parent as Panel)?.Children.Remove(element);
        }

        private static Control Create(Models.MenuItem menuItem)
        {
            if (menuItem.IsSeparator)
            {
                return new Separator();
            }

            var item = new System.Windows.Controls.MenuItem { Header = menuItem.Title };
            if (menuItem.Action != null)
            {
                item.Click += (s, e) => menuItem.Action();
            }
            else if (menuItem.MenuItems.Count == 0)
            {
                item.IsEnabled = false;
            }

            foreach (var child in menuItem.MenuItems)
            {
                item.Items.Add(Create(child));
            }

            return item;
        }

        private async void OnPasswordSubmitted(object sender, EventArgs e)
        {
            Result result;
            using (var password = SecureValue.Create(_passwordView.Password))
            {
                try
                {
                    result = await _onPasswordEntered(password);
                }
                catch (Exception ex)
                {
                    // An unlock that throws (no signed-in user has a salt) is shown as a failed one.
                    result = Result.Fail(ex);
                }
            }

            if (result.Success)
            {
                _passwordView.Reset();
                _passwordError.Visibility = Visibility.Collapsed;
                _menu.IsOpen = false;
                return;
            }

            _passwordView.OnIncorrectPassword();
            _passwordError.Text = string.IsNullOrEmpty(result.Error) ? _passwordView.Error : result.Error;
            _passwordError.Visibility = Visibility.Visible;
        }
    }
}
