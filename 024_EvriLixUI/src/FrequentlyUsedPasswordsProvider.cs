/*
 * Loads a password list from an embedded resource of another assembly once, and hands every caller
 * the same cached array.
 */
using System.IO;
using System.Reflection;

namespace EvriLix.UI;

internal static class FrequentlyUsedPasswordsProvider {
    private const string RESOURCE_NAME = "EvriLix.Resources.Resources.Other.10-million-password-list-top-10000.txt";

    /// <summary>
    /// ExecutionAndPublication runs the loader only once, even when several callers ask at the same
    /// time. All callers then share one task, including its result.
    /// </summary>
    private static readonly Lazy<Task<string[]>> _frequentlyUsedPasswords = new(
        LoadFrequentlyUsedPasswords,
        LazyThreadSafetyMode.ExecutionAndPublication
    );

    public static async Task<string[]> GetFrequentlyUsedPasswords() {
        return await _frequentlyUsedPasswords.Value;
    }

    private static async Task<string[]> LoadFrequentlyUsedPasswords() {
        try {
            // The initial capacity matches the expected list size and avoids regrowth.
            var passwords = new List<string>(10_000);
            var stream = Assembly.Load("EvriLix.Resources").GetManifestResourceStream(RESOURCE_NAME);
            // When the resource is missing, the list is empty and nothing counts as a common
            // password.
            if (stream == null) {
                return Array.Empty<string>();
            }

            using var reader = new StreamReader(stream);
            while (true) {
                var line = await reader.ReadLineAsync();
                // Reading stops at end of stream or at the first blank line, so entries after a
                // blank line are never loaded.
                if (line == null || string.IsNullOrEmpty(line)) {
                    break;
                }

                passwords.Add(line);
            }

            return passwords.ToArray();
        }
        catch (Exception) {
            // Because the Lazy caches this task, a failed load leaves the list empty for the rest
            // of the process.
            return Array.Empty<string>();
        }
    }
}
