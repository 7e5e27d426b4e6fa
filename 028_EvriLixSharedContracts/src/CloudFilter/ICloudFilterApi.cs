/*
 * Narrows the generic cloud filter contract to FileIdentity and adds path-based versions of its
 * handle-based operations. These cover hydrating, dehydrating, setting in-sync and pin state,
 * updating, reading placeholder info, converting, reverting and checking for a cloud tag.
 */
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.CloudFilter;

public interface ICloudFilterApi : ICloudFilterApiBase<FileIdentity>
{
    void HydratePlaceholder(string placeholderPath);

    void DehydratePlaceholder(string placeholderPath);

    void SetInSyncState(string placeholderPath, bool isInSync);

    void SetPinState(string placeholderPath, FilePinState pinState, FilePinFlags pinFlags);

    void UpdatePlaceholder(string placeholderPath, PlaceholderUpdateData<FileIdentity> placeholderUpdateData);

    BasicPlaceholderInfo<FileIdentity> GetBasicPlaceholderInfo(string placeholderPath);

    void ConvertToPlaceholder(string filePath, FileIdentity fileIdentity, bool markInSync);

    void RevertPlaceholder(string filePath);

    bool HasCloudTag(string filePath);
}
