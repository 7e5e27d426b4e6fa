/*
 * Maps a yes/no choice to FileCopyMoveAction: true gives Copy and false gives Move.
 */
using EvriLix.Data.Enums;

namespace EvriLix.CommandBar.Helpers
{
    public static class FileCopyMoveActionHelper
    {
        public static FileCopyMoveAction FileCopyMoveActionFromBool(bool isCopying) => isCopying ? FileCopyMoveAction.Copy : FileCopyMoveAction.Move;
    }
}
