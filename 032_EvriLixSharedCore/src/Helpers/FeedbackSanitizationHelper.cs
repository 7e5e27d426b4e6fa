using System.Linq;
using System.Text;
using EvriLix.Shared.Core.Services;

namespace EvriLix.Shared.Core.Helpers;

/// <summary>
/// Prepares a user's free-text feedback before it is stored in Firestore.
/// </summary>
public static class FeedbackSanitizationHelper
{
    private const char Replacement = '_';

    /// <summary>
    /// The characters that Firebase refuses in its keys and paths.
    /// </summary>
    private static readonly char[] FirebaseForbiddenCharacters = ['.', '$', '#', '[', ']', '/'];

    public static string ReplaceFirebaseForbiddenCharacters(string text)
    {
        var builder = new StringBuilder(text);
        for (var i = 0; i < builder.Length; i++)
        {
            if (FirebaseForbiddenCharacters.Contains(builder[i]) || builder[i] == '\u007F')
                builder[i] = Replacement;
        }

        return builder.ToString();
    }

    /// <summary>
    /// Drops control characters (but line breaks and tabs), hides the local file paths the text names and trims it.
    /// </summary>
    public static string Sanitize(string text)
    {
        var kept = new string(text.Where(c => !char.IsControl(c) || c is '\n' or '\r' or '\t').ToArray());
        return FilePathsObfuscator.ObfuscateFilePaths(kept).Trim();
    }
}
