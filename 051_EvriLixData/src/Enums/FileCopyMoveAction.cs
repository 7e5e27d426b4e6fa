using System.ComponentModel;

namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Description holds the lowercase name used for the action.
    /// </summary>
    public enum FileCopyMoveAction
    {
        [Description("copy")] Copy,
        [Description("move")] Move,

        // The clipboard's name for a move, which 046's file explorer reads.
        Cut = Move
    }
}
