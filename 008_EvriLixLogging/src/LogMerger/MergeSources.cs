/*
 * Enumerations that tag merged log lines by source and by entry kind.
 */
namespace EvriLix.Logging.LogMerger;

enum LineSource
{
    Activity,
    AppLog,
    RalveRiaLog
}

enum EntryKind
{
    Callback,
    Journal,
    RalveRia,
    OwnOp,
    Session,
    AppLog,
    RalveRiaLog
}
