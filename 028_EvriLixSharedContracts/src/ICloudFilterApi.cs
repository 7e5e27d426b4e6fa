using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Legacy wrapper interface. This is the cfapi client that the current archtecture is built upon, and at the moment it is not optimal.
/// </summary>
public interface ICloudFilterApi: ICloudFilterApiBase<FileIdentity>
{
    /// <summary>
    /// The path-based members mirror the SafeHandle members of the base interface.
    /// </summary>
    void HydratePlaceholder(string placeholderPath);

    void DehydratePlaceholder(string placeholderPath);

    void SetInSyncState(string placeholderPath, bool isInSync);

    void SetPinState(string placeholderPath, FilePinState pinState, FilePinFlags pinFlags);

    void UpdatePlaceholder(string placeholderPath, PlaceholderUpdateData<FileIdentity> placeholderUpdateData);

    BasicPlaceholderInfo<FileIdentity> GetBasicPlaceholderInfo(string placeholderPath);

    /// <summary>
    /// With markInSync set, the item is marked in sync as it is converted.
    /// </summary>
    void ConvertToPlaceholder(string filePath, FileIdentity fileIdentity, bool markInSync);

    void RevertPlaceholder(string filePath);

    /// <summary>
    /// Reports whether the file carries the cloud tag.
    /// </summary>
    bool HasCloudTag(string filePath);
}
