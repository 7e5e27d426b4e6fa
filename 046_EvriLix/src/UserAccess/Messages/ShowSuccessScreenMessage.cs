/*
 * Requests the success screen for the locker at the given location.
 */
namespace EvriLix.UserAccess.Messages
{
    public class ShowSuccessScreenMessage
    {
        public string LockerPath { get; set; }

        public ShowSuccessScreenMessage(string lockerPath)
        {
            LockerPath = lockerPath;
        }
    }
}
