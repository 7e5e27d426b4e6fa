namespace EvriLix.Data.Client.Contracts
{
    /// <summary>
    /// The cloud components, as a module initializer is handed them.
    /// </summary>
    public interface ICloudComponents
    {
    }
}
