/*
 * Loads a list of common passwords from a text resource embedded in the EvriLix.Resources assembly
 * and returns it as an array. The load runs only once behind a Lazy task, so every caller,
 * including concurrent ones, awaits the same task and gets the same array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace EvriLix.UI.Services;

#nullable enable

internal static class FrequentlyUsedPasswordsProvider
{
    private const string RESOURCE_NAME = "EvriLix.Resources.Resources.Other.10-million-password-list-top-10000.txt";

    /// <summary>
    /// Lazy's default mode is thread-safe, and it caches the task, so an empty result from a failed
    /// load is kept and never retried.
    /// </summary>
    private static readonly Lazy<Task<string[]>> _frequentlyUsedPasswords = new(LoadFrequentlyUsedPasswords);

    public static async Task<string[]> GetFrequentlyUsedPasswords()
    {
        return await _frequentlyUsedPasswords.Value;
    }

    private static async Task<string[]> LoadFrequentlyUsedPasswords()
    {
        try
        {
            var passwords = new List<string>(capacity: 10000);

            Assembly? assembly = Assembly.Load("EvriLix.Resources");
            Stream? resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            if (resourceStream is null)
            {
                return [];
            }

            using var reader = new StreamReader(resourceStream);
            // Reading stops at the end of the stream or at the first empty line, so any entries
            // after a blank line are not loaded.
            while (await reader.ReadLineAsync() is { } line && !string.IsNullOrEmpty(line))
            {
                passwords.Add(line);
            }

            return passwords.ToArray();
        }
        catch (Exception)
        {
            // Any failure while loading gives an empty array instead of an exception.
            return [];
        }
    }
}
