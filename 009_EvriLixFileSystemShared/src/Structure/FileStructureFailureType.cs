namespace EvriLix.FileSystem.Shared.Structure;

/// <summary>
/// AlreadyExists and DoesNotExist are the only failure kinds.
/// </summary>
public enum FileStructureFailureType
{
    AlreadyExists, DoesNotExist
}
