/*
 * Focuses the attached control and selects its text each time its visibility changes, in both
 * directions. When RegistryService.ExtensionsOn is set and the row holds a File whose IsContainer
 * is false, the selection runs from the start for the length of IO.GetFileNameWithoutExtension's
 * result. In every other case, including rows that are not Files, it covers the whole text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using EvriLix.Core.Registry;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.SharedLib;
using EvriLix.SystemBase;

namespace EvriLix.Styles.Behaviors
{
    public class FocusTextBoxOnRenameBehaviour : Behavior<Control>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.IsVisibleChanged -= AssociatedObject_IsVisibleChanged;
        }

        void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AssociatedObject.Focus();
            Keyboard.Focus(AssociatedObject);
            
            var textbox = (TextBox)AssociatedObject;
            // The null-conditional chain gives null for any row that is not a File, and null fails
            // the false test below.
            var isFile = (((textbox.DataContext as DevExpress.Xpf.Grid.CardData)?.Row as FileExplorerItem)?.Item as EvriLix.FileSystem.Shared.Structure.File)?.IsContainer;
            var textToSelect = RegistryService.ExtensionsOn && isFile == false ? IO.GetFileNameWithoutExtension(textbox.Text) : textbox.Text;
            textbox.Select(0, textToSelect.Length);
        }
    }
}
