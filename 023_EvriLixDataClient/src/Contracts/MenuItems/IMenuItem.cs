// ReSharper disable UnusedMember.Global

using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;

namespace EvriLix.Data.Client.Contracts.MenuItems;

/// <summary>
/// A menu entry that can nest: Children holds sub-entries of the same type, so menus form a tree.
/// </summary>
public interface IMenuItem
{
    BindableCollection<IMenuItem> Children { get; }

    int OrderNo { get; }

    string Header { get; }

    bool IsVisible { get; }

    bool IsEnabled { get; }

    bool IsChecked { get; }

    bool IsCheckable { get; }

    string AutomationId { get; }

    ImageSource Icon { get; }

    /// <summary>
    /// Click handler, awaited as a Task.
    /// </summary>
    Task OnClickCommand();
}
