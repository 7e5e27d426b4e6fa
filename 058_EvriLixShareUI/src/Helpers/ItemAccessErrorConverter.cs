/*
 * Builds ShareItemErrorMessage objects for share inputs. The tooltip-only overload uses the
 * CannotShare resource as the text. The ShareValidation overload returns null for null input.
 * Otherwise it copies the message and description, with IsWarning set only for ErrorType.Warning,
 * so ErrorType.Error gives false.
 */
using EvriLix.ShareUI.Models;
using ShareResources = EvriLix.ShareUI.Properties.Resources;
using EvriLix.Data.Models;

namespace EvriLix.ShareUI.Helpers;

internal static class ItemAccessErrorConverter
{
    internal static ShareItemErrorMessage GetItemErrorMessageWithTooltip(string tooltip)
    {
        return GetItemErrorMessageWithTooltip(ShareResources.CannotShare, tooltip, ErrorType.Error);
    }
    
    internal static ShareItemErrorMessage GetItemErrorMessage(string error)
    {
        return new ShareItemErrorMessage
        {
            Text = error
        };
    }

    internal static ShareItemErrorMessage? GetItemErrorMessage(ShareValidation? status)
    {
        if (status is null)
        {
            return null;
        }

        return GetItemErrorMessageWithTooltip(status.ErrorMessage, status.Description, status.ErrorType);
    }

    internal static ShareItemErrorMessage GetItemErrorMessageWithTooltip(string error, string tooltip, ErrorType errorType)
    {
        return new ShareItemErrorMessage
        {
            Text = error, 
            TooltipText = tooltip,
            IsWarning = errorType == ErrorType.Warning
        };
    }
}
