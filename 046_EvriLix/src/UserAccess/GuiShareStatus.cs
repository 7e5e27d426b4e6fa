/*
 * Three share states, each given an explicit integer value.
 */
namespace EvriLix.UserAccess
{
    public enum GuiShareStatus
    {
        Shared = 0,
        Failed = 1,
        New = 2
    }
}
