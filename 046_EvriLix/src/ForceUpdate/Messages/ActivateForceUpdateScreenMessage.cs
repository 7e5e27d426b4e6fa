/*
 * Message naming the force-update screen to switch to, with optional update details that stay null
 * when the sender passes none.
 */
using EvriLix.Data.Enums;
using ForceUpdateScreens = EvriLix.Data.Update.Enums.ForceUpdateScreen;
using Melranex.Common.Classes;

namespace EvriLix.ForceUpdate.Messages
{
    public class ActivateForceUpdateScreenMessage
    {
        public ForceUpdateScreens ScreenToActivate { get; }
        public UpdateInfo UpdateInfo { get; }

        public ActivateForceUpdateScreenMessage(ForceUpdateScreens screenToActivate, UpdateInfo updateInfo = null)
        {
            ScreenToActivate = screenToActivate;
            UpdateInfo = updateInfo;
        }
    }
}
