/*
 * Exposes a settable activation flag for the main shell.
 */
namespace EvriLix.UIControls.Interfaces
{
    public interface IShell
    {
        bool IsActivated { get; set; }
    }
}
