/*
 * Translates a CopyOrMoveAction into two other enums, CopyOrMoveEnum and FileCopyMoveAction. In
 * both, the caller decides what AbortOnAction becomes by passing the cancelAction argument.
 */
using System;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Extensions
{
    public static class CopyOrMoveActionExtensions
    {
        public static CopyOrMoveEnum ToCopyOrMoveEnum(this CopyOrMoveAction action,
            CopyOrMoveEnum cancelAction = CopyOrMoveEnum.None)
        {
            switch (action)
            {
                // AbortOnAction has no fixed target. With the default argument it yields None, the
                // same result as the None action.
                case CopyOrMoveAction.AbortOnAction:
                    return cancelAction;
                case CopyOrMoveAction.None:
                    return CopyOrMoveEnum.None;
                case CopyOrMoveAction.SkipOnErrorsOnly:
                    return CopyOrMoveEnum.SkipOnErrorsOnly;
                // Any value not listed above throws ArgumentOutOfRangeException, so each new
                // CopyOrMoveAction member needs a case in both methods.
                default:
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }
        }

        public static FileCopyMoveAction ToFileCopyMoveAction(this CopyOrMoveAction action,
            FileCopyMoveAction cancelAction = FileCopyMoveAction.Retry)
        {
            switch (action)
            {
                case CopyOrMoveAction.AbortOnAction:
                    return cancelAction;
                case CopyOrMoveAction.None:
                    // With the default argument, both None and AbortOnAction give Retry. Only
                    // SkipOnErrorsOnly gives Skip.
                    return FileCopyMoveAction.Retry;
                case CopyOrMoveAction.SkipOnErrorsOnly:
                    return FileCopyMoveAction.Skip;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }
        }
    }
}
