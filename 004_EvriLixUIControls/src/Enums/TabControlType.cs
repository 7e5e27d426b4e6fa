/*
 * Names two tab control variants; Basic is the default value 0.
 */
#nullable enable

namespace EvriLix.UIControls.Enums
{
    public enum TabControlType
    {
        Basic,
        Separated
    }
}
