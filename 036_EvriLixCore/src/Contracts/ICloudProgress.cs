namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// One progress report of a locker's cloud transfer.
    /// </summary>
    public interface ICloudProgress
    {
    }
}
