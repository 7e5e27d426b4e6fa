/*
 * Message carrying a FrameworkElementWrapper and a name, both read-only after construction. A
 * FrameworkElement can be passed for the wrapper because it converts implicitly.
 */
namespace EvriLix.Data.Client.Messages
{
    using System.Windows;

    using Models;

    public class FilesShownMessage
    {
        public FrameworkElementWrapper NewFile { get; }

        public string Name { get; }

        public FilesShownMessage(FrameworkElementWrapper newFile, string name)
        {
            this.NewFile = newFile;
            this.Name = name;
        }
    }
}
