namespace EvriLix.FileIndex.Abstract
{
    /// <summary>
    /// Index manager for cloud lockers, its file cache built from the cloud contents.
    /// </summary>
    public interface ICloudLockerIndexManager : ILockerIndexManager
    {
    }
}
