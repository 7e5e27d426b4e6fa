namespace EvriLix.Shared.Contracts;

/// <summary>
/// Resolves identities and emails in both directions; unknown entries may be missing from the
/// returned maps.
/// </summary>
public interface IIdentitiesMappingService
{
    /// <summary>
    /// Resolves user identities to emails, using the provided service.
    /// This will skip Empty Guids and timestamps of deleted accounts.
    /// </summary>
    /// <param name="identities">An array of user identity identifiers.</param>
    /// <param name="token">A cancellation token.</param>
    Task<Dictionary<Guid, string>> MapUserIdentitiesToEmails(Guid[] identities, CancellationToken token = default);

    /// <summary>
    /// Keys are the emails passed in; emails that do not resolve may be absent.
    /// </summary>
    Task<Dictionary<string, Guid>> MapIdentitiesByEmails(string[] emails, CancellationToken token = default);

    /// <summary>
    /// Maps each email to whether it is valid.
    /// </summary>
    Task<Dictionary<string, bool>> ValidateEmails(string[] emails, CancellationToken token = default);
}
