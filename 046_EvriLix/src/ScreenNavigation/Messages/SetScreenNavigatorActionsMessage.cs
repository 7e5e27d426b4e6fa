/*
 * Message naming which screen the navigator's back action should lead to.
 */
using EvriLix.ScreenNavigation.Enums;

namespace EvriLix.ScreenNavigation.Messages
{
    public class SetScreenNavigatorActionsMessage
    {
        public Screens BackAction { get; set; }

        public SetScreenNavigatorActionsMessage(Screens backAction)
        {
            BackAction = backAction;
        }
    }
}
