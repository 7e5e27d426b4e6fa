using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Contracts;

/// <summary>
/// File-system execution the operation handlers delegate to.
/// </summary>
internal interface IFileOperationService
{
    /// <summary>Deletes the file.</summary>
    Task DeleteAsync(FileId fileId, CancellationToken ct);

    /// <summary>Moves the file to <paramref name="newPath"/>.</summary>
    Task RenameAsync(FileId fileId, string newPath, CancellationToken ct);
}
