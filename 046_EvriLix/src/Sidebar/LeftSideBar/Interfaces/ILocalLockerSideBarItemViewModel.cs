using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EvriLix.Sidebar.LeftSideBar.Interfaces;

public interface ILocalLockerSideBarItemViewModel
{
  /// <summary>
  /// Executes when dragged over
  /// </summary>
  void ItemDraggedOver(object sender, DragEventArgs e);

  /// <summary>
  /// Executes when item is hovered over
  /// </summary>
  void ItemDragEnter(object sender, DragEventArgs e);

  /// <summary>
  /// Executes when mouse left item boundaries
  /// </summary>
  void ItemDragLeave(object sender, DragEventArgs e);

  /// <summary>
  /// Executes when item is dropped
  /// </summary>
  Task ItemDropped(object sender, DragEventArgs e);

  /// <summary>
  /// Cancels renaming locker
  /// </summary>
  void CancelRename();

  /// <summary>
  /// Renames locker
  /// </summary>
  /// <param name="sender">Button that was clicked</param>
  Task Rename(object sender, RoutedEventArgs e);

  /// <summary>
  /// Handles key presses while the locker name is being edited.
  /// </summary>
  void OnKeyboardKeyClicked(KeyEventArgs e);
}
