namespace EvriLix.Data.Features
{
    /// <summary>
    /// The "CloudLockerShare" feature toggle, by which the container hands out the tray's CloudLockerShareFeature.
    /// </summary>
    public interface ICloudLockerShareFeature : IFeature
    {
    }
}
