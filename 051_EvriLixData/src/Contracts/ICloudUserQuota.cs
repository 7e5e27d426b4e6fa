namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// The cloud account's storage quota.
    /// </summary>
    public interface ICloudUserQuota
    {
    }
}
