namespace EvriLix.Shared.Data.Exceptions.SyncEngine;

/// <summary>
/// This code is returned when the loker has read-only permissions and we try to make any change to it.
/// </summary>
public class PermissionsException : SyncEngineException
{
    /// <summary>
    /// Fixed message, so no caller can add item details.
    /// </summary>
    public PermissionsException()
        : base("Insufficient permissions to modify item") { }
}
