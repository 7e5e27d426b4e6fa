/*
 * Whether the recovery key is being created or recreated.
 */
namespace EvriLix.Data.Client.Enums.RecoveryKey
{
    public enum RecoveryState
    {
        Create,
        Recreate
    }
}
