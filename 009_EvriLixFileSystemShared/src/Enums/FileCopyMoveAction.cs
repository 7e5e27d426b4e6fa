/*
 * Names the two transfer kinds, copy and move, each with a lowercase description.
 */
using System.ComponentModel;

namespace EvriLix.FileSystem.Shared.Enums
{
    public enum FileCopyMoveAction
    {
        [Description("copy")]
        Copy,

        [Description("move")]
        Move
    }
}
