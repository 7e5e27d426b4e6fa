/*
 * Rewrites an exception's message in place before it is logged. I/O, access and missing-key
 * exceptions keep their text, but every single-quoted span is masked. Argument exceptions get a
 * fixed message. Other types are left untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;

namespace EvriLix.Logging;

internal static partial class ExceptionObfuscator
{
    [GeneratedRegex("'[^']*'", RegexOptions.IgnoreCase)]
    private static partial Regex TextWrappedByQuotes();

    public static void ObfuscateException(Exception ex)
    {
        // Any failure while rewriting is swallowed, so the exception still passes on with its
        // original message.
        try
        {
            if (ex is IOException or UnauthorizedAccessException or KeyNotFoundException)
            {
                string obfuscatedMessage = TextWrappedByQuotes().Replace(ex.Message, "'<OBFUSCATED>'");
                ReflectionHelper.SetPrivateFieldValue(ex, "_message", obfuscatedMessage);
            }
            else if (ex is ArgumentException)
            {
                ReflectionHelper.SetPrivateFieldValue(ex, "_message", "The exception message is obfuscated.");
            }
        }
        catch (Exception)
        {
        }
    }
}
