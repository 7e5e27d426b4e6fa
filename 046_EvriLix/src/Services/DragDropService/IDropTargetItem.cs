using EvriLix.Data.Client.Contracts.DragDrop;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.Services.DragDropService;

public interface IDropTargetItem : IDropTarget
{
  public FileStructureItem Item { get; }
}
