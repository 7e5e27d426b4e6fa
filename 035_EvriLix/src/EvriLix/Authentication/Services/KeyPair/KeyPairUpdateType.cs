/*
 * Lists the two kinds of key pair update: a new master key or a new recovery key.
 */
namespace EvriLix.Authentication.Services.KeyPair;

internal enum KeyPairUpdateType
{
    NewMasterKey,
    NewRecoveryKey
}
