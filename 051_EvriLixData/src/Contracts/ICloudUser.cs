namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// The cloud account's user, as the cloud reports it.
    /// </summary>
    public interface ICloudUser
    {
    }
}
