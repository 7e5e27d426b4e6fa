using EvriLix.Shared.Utility.Handles;

namespace EvriLix.Shared.Contracts.V4;

/// <summary>
/// Hands out file handles that are held until the returned holder releases them.
/// </summary>
public interface IFileHandleRentPool
{
    /// <summary>
    /// Rents a file so it can be read or modified.
    /// </summary>
    /// <param name="path">The path to the file. Should be an absolute path.</param>
    Task<RentedHandleHolder> Rent(string path);
}
