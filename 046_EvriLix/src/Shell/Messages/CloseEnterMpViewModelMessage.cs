/*
 * Holds one flag, IsViewUnlocking, in a public field that stays writable.
 */
namespace EvriLix.Shell.Messages
{
    public class CloseEnterMpViewModelMessage
    {
        public bool IsViewUnlocking;

        public CloseEnterMpViewModelMessage(bool isViewUnlocking)
        {
            IsViewUnlocking = isViewUnlocking;
        }
    }
}
