/*
 * Access kinds, with explicit values 0 to 3 that stay fixed.
 */
namespace EvriLix.Shared.Data;

public enum AccessType
{
    User = 0,
    RootShareLink = 1,
    ShareLink = 2,
    DropLink = 3
}
