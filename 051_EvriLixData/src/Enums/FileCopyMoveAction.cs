/*
 * Copy or move, each with a lowercase text form in its Description attribute.
 */
using System.ComponentModel;

namespace EvriLix.Data.Enums
{
    public enum FileCopyMoveAction
    {
        [Description("copy")] Copy,
        [Description("move")] Move
    }
}
