namespace EvriLix.Data.Lockers
{
    /// <summary>
    /// Values are explicit so stored locker types keep their meaning if members are reordered.
    /// </summary>
    public enum LockerType
    {
        Local = 0,
        Cloud = 1,

        // The names that 049's core handlers give a locker on the cloud and one on this machine only.
        Remote = Cloud,
        RemoteLocker = Cloud,
        EvriLix = Local
    }
}
