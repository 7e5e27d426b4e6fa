/*
 * Lists the three actions passed as the parameter of a sync-change command.
 */
namespace EvriLix.UI.Core;

public enum SyncCommandType
{
    Refresh,
    Resume,
    Pause,
}
