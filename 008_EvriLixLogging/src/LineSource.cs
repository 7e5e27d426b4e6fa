/*
 * Lists three sources a line can come from, numbered by default from zero.
 */
namespace EvriLix.Logging
{
    internal enum LineSource
    {
        Activity,
        AppLog,
        RalveRiaLog
    }
}
