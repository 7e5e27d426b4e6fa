using System.Windows;

namespace EvriLix.UIControls.Windows
{
    /// <summary>
    /// Base window of the dialog views (message box, locker creation, files in use, ...); the
    /// views set their content and handlers in XAML, and the window manager shows them.
    /// </summary>
    public class DialogWindow : Window
    {
    }
}
