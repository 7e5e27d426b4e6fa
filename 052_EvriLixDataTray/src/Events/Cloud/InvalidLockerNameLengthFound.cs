using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// A cloud locker could not be made local: its name makes its path too long.
    /// </summary>
    public class InvalidLockerNameLengthFound : MediatorNotification
    {
        public string LockerName { get; }

        public InvalidLockerNameLengthFound(string lockerName)
        {
            LockerName = lockerName;
        }
    }
}
