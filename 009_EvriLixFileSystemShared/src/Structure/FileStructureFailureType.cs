namespace EvriLix.FileSystem.Shared.Structure;

/// <summary>
/// AlreadyExists and DoesNotExist are what the rename service reports; VolumeRemoved is the
/// case the explorer's rename handler logs for a locker's volume that went away.
/// </summary>
public enum FileStructureFailureType
{
    AlreadyExists, DoesNotExist, VolumeRemoved
}
