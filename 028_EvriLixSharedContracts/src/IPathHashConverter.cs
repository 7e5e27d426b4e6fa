using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
///     A service for converting paths to hashes using the hashes of path elements. This approach allows for caching in
///     addition to
///     path transformation.
/// </summary>
public interface IPathHashConverter {
    /// <summary>
    /// Hashing per path element lets already seen prefixes be reused from a cache.
    /// </summary>
    string GetHashedPath(string filePath);

    /// <summary>
    /// Delegates through ToString, so both overloads give the same hash for one path.
    /// </summary>
    public string GetHashedPath(LocalPath path) => this.GetHashedPath(path.ToString());
}
