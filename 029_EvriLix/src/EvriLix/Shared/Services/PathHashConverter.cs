/*
 * Returns the given path unchanged unless the runtime-information check reports true; in that case
 * every path maps to the same fixed placeholder string, so no path detail is passed on.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared.Services;

[ExcludeFromCodeCoverage(Justification = "Too simple to test")]
internal class PathHashConverter(IRuntimeInformation runtimeInformation) : IPathHashConverter
{
    private const string ObfuscatedPlaceholder = "<obfuscated>";

    public string GetHashedPath(string filePath)
    {
        if (!runtimeInformation.IsObfuscated())
        {
            return filePath;
        }

        return ObfuscatedPlaceholder;
    }
}
