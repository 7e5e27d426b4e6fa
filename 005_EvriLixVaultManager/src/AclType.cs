/*
 * Enumerates four access-control levels; their underlying values follow declaration order from
 * zero.
 */
namespace EvriLix.VaultManager;

public enum AclType
{
    Admin,
    Owner,
    User,
    Readonly
}
