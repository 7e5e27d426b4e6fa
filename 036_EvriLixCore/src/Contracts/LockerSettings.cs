namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// A cloud locker's own settings in the user's settings.
    /// </summary>
    public class LockerSettings
    {
        /// <summary>
        /// New files of the locker stay in the cloud only (cloud only), rather than being kept on
        /// this computer too (cloud and locally).
        /// </summary>
        public bool OffloadNewFiles { get; set; }
    }
}
