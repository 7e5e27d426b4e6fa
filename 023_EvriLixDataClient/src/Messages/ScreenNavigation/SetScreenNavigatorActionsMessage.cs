/*
 * Message carrying a ReturnScreenType back action, passed to the constructor and settable
 * afterwards.
 */
namespace EvriLix.Data.Client.Messages.ScreenNavigation
{
    using Enums.ScreenNavigation;

    public class SetScreenNavigatorActionsMessage
    {
        public ReturnScreenType BackAction { get; set; }

        public SetScreenNavigatorActionsMessage(ReturnScreenType backAction)
        {
            this.BackAction = backAction;
        }
    }
}
