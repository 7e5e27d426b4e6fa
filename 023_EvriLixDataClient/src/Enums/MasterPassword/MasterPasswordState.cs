/*
 * Whether the master password is being created or reset.
 */
namespace EvriLix.Data.Client.Enums.MasterPassword
{
    public enum MasterPasswordState
    {
        Create,
        Reset
    }
}
