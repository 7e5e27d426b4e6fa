using System.Text.RegularExpressions;

namespace EvriLix.UI;

public partial class MigrationWarningService
{
    /// <summary>
    /// A process name as the warning shows it: control and other unprintable characters dropped, at most
    /// MaxProcessNameLength characters.
    /// </summary>
    private static string SanitizeProcessName(string? processName)
    {
        var name = UnprintableCharacters().Replace(processName ?? string.Empty, string.Empty).Trim();
        return name.Length > MaxProcessNameLength ? name[..MaxProcessNameLength] : name;
    }

    [GeneratedRegex(@"\p{C}")]
    private static partial Regex UnprintableCharacters();
}
