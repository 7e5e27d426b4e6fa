namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// A file that a sync offloaded (its content left on the cloud only).
    /// </summary>
    public interface ICloudOffloaded
    {
    }
}
