/*
 * Bit flags for log categories that combine with bitwise OR; for example, Journal | AppLog is 2 +
 * 32 = 34.
 */
using System;

namespace EvriLix.Shared.Contracts;

[Flags]
public enum LogMergerCategories
{
    None = 0,
    Callback = 1 << 0,
    Journal = 1 << 1,
    RalveRia = 1 << 2,
    OwnOp = 1 << 3,
    Session = 1 << 4,
    AppLog = 1 << 5,
    RalveRiaLog = 1 << 6,
    /// <summary>
    /// All sets all seven bits, 1 + 2 + 4 + ... + 64 = 127.
    /// </summary>
    All = Callback | Journal | RalveRia | OwnOp | Session | AppLog | RalveRiaLog,
}
