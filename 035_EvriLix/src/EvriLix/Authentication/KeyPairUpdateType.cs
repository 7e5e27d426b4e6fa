/*
 * Lists the two kinds of key pair update: a new master key or a new recovery key.
 */
namespace EvriLix.Authentication;

internal enum KeyPairUpdateType
{
    NewMasterKey,
    NewRecoveryKey
}
