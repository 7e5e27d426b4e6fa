/*
 * Enumeration of two share states, pending or accepted, numbered from zero.
 */
namespace EvriLix.VaultManager.Enums;

public enum ItemShareStatus
{
    Pending,
    Accepted,
}
