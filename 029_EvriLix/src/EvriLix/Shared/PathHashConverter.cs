/*
 * Returns the given path unchanged when the runtime-information check is false; otherwise every
 * path maps to one fixed constant. No hash is computed in either case.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

internal class PathHashConverter : IPathHashConverter
{
    private const string ObfuscatedPlaceholder = "<obfuscated>";
    private readonly IRuntimeInformation _runtimeInformation;

    public PathHashConverter(IRuntimeInformation runtimeInformation)
    {
        _runtimeInformation = runtimeInformation;
    }

    public string GetHashedPath(string filePath)
    {
        if (!_runtimeInformation.IsObfuscated())
        {
            return filePath;
        }

        return ObfuscatedPlaceholder;
    }
}
