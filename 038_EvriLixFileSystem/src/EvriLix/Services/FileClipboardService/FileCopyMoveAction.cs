/*
 * Names the two clipboard actions, copy and move, each tagged with a lowercase Description text.
 */
using System.ComponentModel;

namespace EvriLix.Services.FileClipboardService
{
    public enum FileCopyMoveAction
    {
        [Description("copy")]
        Copy,
        [Description("move")]
        Move,
    }
}
