namespace EvriLix.Data.Enums
{
    public enum ConvertToLockerType
    {
        /// <summary>
        /// Local locker
        /// </summary>
        Local,

        /// <summary>
        /// Cloud locker
        /// </summary>
        Cloud
    }
}
