/*
 * Lists seven entry kinds, numbered by default from zero starting at Callback.
 */
namespace EvriLix.Logging
{
    internal enum EntryKind
    {
        Callback,
        Journal,
        RalveRia,
        OwnOp,
        Session,
        AppLog,
        RalveRiaLog
    }
}
