/*
 * Enumeration of four access-control levels with default integer values starting at zero.
 */
namespace EvriLix.VaultManager.Enums;

public enum AclType
{
    Admin,
    Owner,
    User,
    Readonly,
}
