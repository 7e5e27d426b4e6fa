/*
 * Names the three sizes that icon and thumbnail lookups accept.
 */
namespace EvriLix.FileSystem.Shared.Icons.Enums;

public enum IconSize
{
    Small,
    Medium,
    Large
}
