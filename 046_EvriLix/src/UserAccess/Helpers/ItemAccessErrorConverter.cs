/*
 * Builds the error messages shown next to items in the access list, from plain text, from a
 * tooltip, or from a share validation status. Only ErrorType.Warning marks a message as a warning;
 * every other type is shown as an error.
 */
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.UserAccess.Models;
using ShareStatus = EvriLix.Data.Models.ShareValidation;

namespace EvriLix.UserAccess.Helpers
{
    internal static class ItemAccessErrorConverter
    {
        internal static AccessItemErrorMessage GetItemErrorMessage(string error)
        {
            return new AccessItemErrorMessage { Text = error };
        }

        internal static AccessItemErrorMessage GetItemErrorMessageWithTooltip(string tooltip)
        {
            // When only a tooltip is given, the text is the generic cannot-share string and the
            // type is Error.
            return GetItemErrorMessageWithTooltip(Strings.CannotShare, tooltip, ErrorType.Error);
        }

        internal static AccessItemErrorMessage GetItemErrorMessage(ShareStatus status)
        {
            // A null status yields no message instead of an empty one.
            if (status == null)
                return null;

            return GetItemErrorMessageWithTooltip(status.ErrorMessage, status.Description, status.ErrorType);
        }

        internal static AccessItemErrorMessage GetItemErrorMessageWithTooltip(
            string error, string tooltip, ErrorType errorType)
        {
            return new AccessItemErrorMessage
            {
                Text = error,
                TooltipText = tooltip,
                IsWarning = errorType == ErrorType.Warning
            };
        }
    }
}
