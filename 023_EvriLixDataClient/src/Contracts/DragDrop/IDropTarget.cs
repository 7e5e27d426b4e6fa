/*
 * Contract for an object with a settable drop-target flag.
 */
namespace EvriLix.Data.Client.Contracts.DragDrop
{
    public interface IDropTarget
    {
        bool IsDropTarget { get; set; }
    }
}
