/*
 * Rates a password by its length and by how many of four character classes it contains: ASCII
 * lowercase, ASCII uppercase, digits and anything else.
 */
using System.Text.RegularExpressions;
using EvriLix.Shared.Core.Utility;
using EvriLix.UI.Enums;
using EvriLix.UI.Models;

namespace EvriLix.UI.Services;

internal static partial class PasswordStrengthResolver
{
    private static readonly Regex[] REGEX_COLLECTION =
    {
        LowercaseAZ(),
        UppercaseAZ(),
        Digits(),
        OtherUnicodeCharacters()
    };

    /// <summary>
    /// An empty string gives Undefined and under 10 characters gives VeryWeak, both marked
    /// TooShort. A longer string matches at least one class, so hits run from 1 to 4, and the
    /// result is the enum value hits + 1. A string with only digits is forced to VeryWeak with
    /// DigitsOnly.
    /// </summary>
    public static PasswordStrengthResult ResolvePasswordStrength(UnmanagedSecureString unsafeString)
    {
        if (unsafeString.Length == 0)
        {
            return new PasswordStrengthResult(PasswordStrength.Undefined, PasswordTrait.TooShort);
        }

        if (unsafeString.Length < 10)
        {
            return new PasswordStrengthResult(PasswordStrength.VeryWeak, PasswordTrait.TooShort);
        }

        var regexHits = REGEX_COLLECTION.Count(c => c.IsMatch(unsafeString));

        if (regexHits == 1 && Digits().IsMatch(unsafeString))
        {
            return new PasswordStrengthResult(PasswordStrength.VeryWeak, PasswordTrait.DigitsOnly);
        }

        return new PasswordStrengthResult((PasswordStrength) regexHits + 1, PasswordTrait.None);
    }

    [GeneratedRegex("[a-z]")]
    private static partial Regex LowercaseAZ();

    [GeneratedRegex("[A-Z]")]
    private static partial Regex UppercaseAZ();

    [GeneratedRegex("[0-9]")]
    private static partial Regex Digits();

    [GeneratedRegex("[^a-zA-Z0-9]")]
    private static partial Regex OtherUnicodeCharacters();
}
