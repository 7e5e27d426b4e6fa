namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// The user's cloud storage: its size, what is used and what is free, in bytes, and the used
    /// share of it (0 to 1).
    /// </summary>
    public class RalveRiaUserCloudQuota
    {
        public ulong Total { get; set; }
        public ulong Used { get; set; }
        public ulong Free { get; set; }
        public long Quota { get; set; }
        public double Relative { get; set; }
    }
}
