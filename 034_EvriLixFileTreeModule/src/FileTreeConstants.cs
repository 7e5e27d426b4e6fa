namespace EvriLix.FileTreeModule;

internal static class FileTreeConstants
{
    /// <summary>
    /// Root nodes are identified by the empty Guid rather than by a stored record id.
    /// </summary>
    public static readonly Guid ROOT_ID = Guid.Empty;
}
