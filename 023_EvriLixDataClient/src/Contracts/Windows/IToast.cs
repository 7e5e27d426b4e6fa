/*
 * A shown toast whose visibility is read and set through IsOpen.
 */
namespace EvriLix.Data.Client.Contracts.Windows
{
    public interface IToast
    {
        bool IsOpen { get; set; }
    }
}
