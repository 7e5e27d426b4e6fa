/*
 * Lists four invoke kinds: logged in, logged out, start, and unknown.
 */
namespace EvriLix.App.Enums;

internal enum InvokeType
{
    LoggedIn,
    LoggedOut,
    Start,
    Unknown
}
