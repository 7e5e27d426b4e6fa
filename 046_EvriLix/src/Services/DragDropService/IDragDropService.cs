/*
 * Drag-and-drop contract for explorer items, grouped into helpers, drag behavior, adorner and drop
 * handling. Its set and reset or clear pairs (drag start point and moved-far-enough state, adorner
 * origin, context-menu status, view mode) mean it keeps state between the separate mouse and drag
 * events of a single drag.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EvriLix.Data.Client.Contracts.DragDrop;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.UIControls.Abstract;

namespace EvriLix.Services.DragDropService;

public interface IDragDropService
{
  FileExplorerViewMode ViewMode { get; set; }

  // Helpers
  IDataObject CreateDropData(IDragItem[] items);

  /// <summary>
  /// Returns whether explorer items could be read from the data object, and hands them back through
  /// the out array.
  /// </summary>
  bool TryGetExplorerItemsFromData(IDataObject data, out ExplorerItem[] explorerItems);

  // Drag behavior
  void SetContextMenuStatus(bool isMenuOpened);

  bool CheckIfMouseMovedFarEnough(MouseEventArgs e);
  void ResetMouseMovedFarEnough();
  void SetDragStartPoint(MouseButtonEventArgs e);
  void SetDragDropEffect(DragEventArgs e, DragDropEffects defaultEffect);
  void ClearItemDropTarget(IDropTarget dropTarget, DragEventArgs e);

  bool IsDropSourceValid(DragEventArgs e);
  bool IsDropTargetValid(IDropTargetItem dropTarget, IDataObject data);
  bool AreDropItemsValid(IDataObject data);

  // Drag adorner
  void SetAdornerOriginPoint(Point origin);
  void ClearAdornerOriginPoint();
  void CreateDragDropAdorner(UIElement originElement, IDragItem[] items, Point originPoint, UIElement draggedElement);
  void UpdateDragDropAdorner();
  void RemoveDragDropAdorner();

  // Drop behavior
  Task ItemsDropped(IDropTargetItem targetItem, DragEventArgs e);
  Task ItemsDropped(Folder targetFolder, DragEventArgs e);
  Task<bool?> CheckDroppingPreference(DragDropKeyStates keyState = DragDropKeyStates.None);
  Task<CopyOrMoveAction> GetDroppingPreference(DragDropKeyStates keyState);
  Task<bool> HandleOutOfLockerDrop(Folder targetFolder, string[] paths, bool isCopying);
}
