namespace EvriLix.Data.Lockers
{
    /// <summary>
    /// Values are explicit so stored locker types keep their meaning if members are reordered.
    /// </summary>
    public enum LockerType
    {
        Local = 0,
        Cloud = 1
    }
}
