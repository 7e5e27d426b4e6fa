using System.Windows.Media;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.Services.DragDropService;

public interface IDragItem
{
  public FileStructureItem Item { get; }
  public string Name { get; }
  public ImageSource Icon { get; }
}
