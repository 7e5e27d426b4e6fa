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

        /// <summary>
        /// The locker's share-via-link data, sealed to the user's key chain, as Base64.
        /// </summary>
        public string ShareLockerData { get; set; }
    }
}
