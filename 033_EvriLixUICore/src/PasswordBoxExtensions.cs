using System.Reflection;
using System.Windows.Controls;

namespace EvriLix.UI.Core.Extensions;

public static class PasswordBoxExtensions
{
    private static readonly MethodInfo? Select =
        typeof(PasswordBox).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic, [typeof(int), typeof(int)]);

    /// <summary>
    /// Puts the caret before the character at <paramref name="index"/>; a <see cref="PasswordBox"/> offers this only
    /// through its non-public Select(start, length).
    /// </summary>
    public static void SetCaretIndex(this PasswordBox passwordBox, int index)
    {
        Select?.Invoke(passwordBox, [index, 0]);
    }
}
