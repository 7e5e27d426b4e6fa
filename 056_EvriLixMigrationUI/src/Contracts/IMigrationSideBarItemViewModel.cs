/*
 * Contract for a sidebar item that shows migration progress and running state, and handles status
 * clicks, renaming and key presses.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EvriLix.MigrationUI.Contracts
{
    public interface IMigrationSideBarItemViewModel
    {
        double MigrationProgress { get; }

        bool MigrationIsRunning { get; }

        Task ShowStatus(object sender, MouseButtonEventArgs e);

        void CancelRename();

        Task Rename(object sender, RoutedEventArgs e);

        void OnKeyboardKeyClicked(KeyEventArgs e);
    }
}
