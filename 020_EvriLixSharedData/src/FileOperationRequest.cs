namespace EvriLix.Shared.Data;

/// <summary>
/// Makes a request for file operation to be performed. Follows Command pattern.
/// </summary>
public record FileOperationRequest
{
    /// <param name="operationType">
    /// Type of the operation/command to perform.
    /// </param>
    /// <param name="filePath">
    /// Path of the supplied file. Typically, this is the <b>only</b> argument used.
    /// Any additional file parameters are considered auxiliary (e.g. the RENAME operation takes
    /// OldFilePath and FilePath, however only FilePath is the main argument. Given RENAME is the
    /// only type of operation accepting both OldFilePath and FilePath).
    /// </param>
    /// <param name="oldFilePath">
    /// The old path of the supplied file. This is optional and typically isn't needed, as its the
    /// FilePath which is considered primary identifier of file. However, there are some cases
    /// (e.g. when performing RENAME type of operation), there is requirement to know both new and
    /// old path of the supplied file. 
    /// </param>
    public FileOperationRequest(FileOperation operationType, string filePath, string? oldFilePath = null)
    {
        // OldFilePath may be null for every operation that is not a rename.
        OperationType = operationType;
        FilePath = filePath;
        OldFilePath = oldFilePath;
    }

    public FileOperation OperationType { get; }
    public string FilePath { get; }
    public string? OldFilePath { get; }

    /// <summary>
    /// Defaults to true. Callers outside the reconciler must set it to false explicitly.
    /// </summary>
    public bool IsFromReconciler { get; set; } = true;

    public override string ToString()
    {
        // FilePath is printed as NewPath, to match rename semantics.
        return @$"Type = {OperationType}, OldPath = {OldFilePath}, NewPath = {FilePath}";
    }
}
