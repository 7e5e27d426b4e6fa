using System.Text.RegularExpressions;

namespace EvriLix.UI;

internal static partial class PasswordStrengthResolver
{
    // CAUTION: This array stores actual password characters; avoid logging its contents
    // Also this array escapes pinned GC memory allowing GC to move the memory arround
    // but weak password will contain a few number of characters before exiting the method
    private static readonly Regex[] REGEX_COLLECTION = [LowercaseAZ(), UppercaseAZ(), Digits(), OtherUnicodeCharacters()];

    [GeneratedRegex("[a-z]")]
    private static partial Regex LowercaseAZ();

    [GeneratedRegex("[A-Z]")]
    private static partial Regex UppercaseAZ();

    [GeneratedRegex("[0-9]")]
    private static partial Regex Digits();

    [GeneratedRegex("[^a-zA-Z0-9]")]
    private static partial Regex OtherUnicodeCharacters();

    public static PasswordStrengthResult ResolvePasswordStrength(EvriLix.Shared.Core.Utility.UnmanagedSecureString unsafeString)
    {
        if (unsafeString.Length == 0)
        {
            return new PasswordStrengthResult(PasswordStrength.Undefined, PasswordTrait.TooShort);
        }

        // Length is checked before any character class, so a short password rates VeryWeak
        // whatever it contains.
        if (unsafeString.Length < 10)
        {
            return new PasswordStrengthResult(PasswordStrength.VeryWeak, PasswordTrait.TooShort);
        }

        // Score is the number of classes present, 1 to 4; class counts, not repetitions, decide
        // strength.
        var score = REGEX_COLLECTION.Count(c => c.IsMatch(unsafeString));

        // Score 1 with a digit match means digits only.
        if (score == 1 && Digits().IsMatch(unsafeString))
        {
            return new PasswordStrengthResult(PasswordStrength.VeryWeak, PasswordTrait.DigitsOnly);
        }

        // Relies on PasswordStrength values lining up with score+1, for example all four classes
        // gives (PasswordStrength)5.
        return new PasswordStrengthResult((PasswordStrength)(score + 1), PasswordTrait.None);
    }
}
