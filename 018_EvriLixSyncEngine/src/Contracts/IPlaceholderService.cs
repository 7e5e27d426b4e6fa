using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Contracts;

internal interface IPlaceholderService
{
    /// <param name="identity">Identity to stamp on the new placeholder.</param>
    Task CreateAsync(Node node, string parentPath, FileIdentityV4 identity, CancellationToken ct);
    /// <summary>
    /// Returns a success flag; expectedUsn guards against concurrent local changes, and the default
    /// applies no expectation.
    /// </summary>
    Task<bool> UpdateAsync(
        FileId fileId, Node node, FileIdentityV4 identity, CancellationToken ct,
        Usn expectedUsn = default, bool dehydrate = false, bool markInSync = true);

    /// <summary>
    /// Converts a regular file into a placeholder in place, preserving its data.
    /// </summary>
    Task ConvertToPlaceholderAsync(FileId fileId, Node node, FileIdentityV4 identity, CancellationToken ct, bool markInSync = true);
    /// <summary>
    /// Removes the stamped identity from the file.
    /// </summary>
    Task StripIdentityAsync(FileId fileId, CancellationToken ct);
    void SetExcludedPinState(FileId fileId);
    /// <summary>
    /// Returns the Usn after clearing, so callers can pass it as an expected Usn to a later update.
    /// </summary>
    Usn ClearExcludedPinState(FileId fileId);
    void SetPinState(FileId fileId, FilePinState pinState);
}
