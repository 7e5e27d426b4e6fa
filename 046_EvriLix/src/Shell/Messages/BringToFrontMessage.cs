/*
 * Message holding one flag, taken from the constructor's onlyIfActive argument, which defaults to
 * false.
 */
namespace EvriLix.Shell.Messages
{
    public class BringToFrontMessage
    {
        public bool OnyIfActive { get; private set; }

        public BringToFrontMessage(bool onlyIfActive = false)
        {
            OnyIfActive = onlyIfActive;
        }
    }
}
