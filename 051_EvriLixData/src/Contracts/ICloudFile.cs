using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// A file of a cloud locker as a sync run reports it.
    /// </summary>
    public interface ICloudFile
    {
        string Id { get; set; }
        int AverageSpeed { get; set; }
        DirectionEnum Direction { get; set; }
        string Name { get; set; }
        FileStatus Status { get; set; }
        SyncStatus StatusCode { get; set; }
        CloudFileError Error { get; set; }
        CloudItemType Type { get; set; }
        string IconBase64 { get; set; }
        string Extension { get; }
        string Path { get; set; }
    }
}
