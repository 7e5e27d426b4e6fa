/*
 * Share state of an item, either Pending or Accepted.
 */
namespace EvriLix.VaultManager;

public enum ItemShareStatus
{
    Pending,
    Accepted,
}
