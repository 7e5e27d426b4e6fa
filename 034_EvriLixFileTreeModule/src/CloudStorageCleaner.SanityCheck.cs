namespace EvriLix.FileTreeModule;

public partial class CloudStorageCleaner
{
    /// <summary>
    /// How many objects of the "without content" list are asked for again one by one.
    /// </summary>
    private const int SANITY_CHECK_SAMPLE_SIZE = 10;

    /// <summary>
    /// Asks the storage again, by id, for a sample of the objects that the locker listing did not
    /// hold, so the log tells a listing gap from content that is really missing. Returns e.g.
    /// "0 of 10 found".
    /// </summary>
    private async Task<string> SanityCheck(HashSet<Guid> withoutContent)
    {
        var sample = withoutContent.Take(SANITY_CHECK_SAMPLE_SIZE).ToArray();
        try
        {
            var found = await _cloudStorageService.GetObjects(sample).CountAsync();
            return $"{found} of {sample.Length} found";
        }
        catch (Exception e)
        {
            return $"failed ({e.GetType().Name})";
        }
    }
}
