/*
 * Message carrying a single locker name, passed in through the constructor.
 */
namespace EvriLix.Cloud.Messages
{
    public class LockerNameSyncErrorMessage
    {
        public string LockerName { get; set; }

        public LockerNameSyncErrorMessage(string lockerName)
        {
            LockerName = lockerName;
        }
    }
}
