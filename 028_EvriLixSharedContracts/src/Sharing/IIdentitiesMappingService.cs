/*
 * Maps identity Guids to emails and emails back to Guids, and validates emails. Each call takes an
 * array and returns a dictionary keyed by the input values.
 */
namespace EvriLix.Shared.Contracts.Sharing;

public interface IIdentitiesMappingService
{
    Task<Dictionary<Guid, string>> MapUserIdentitiesToEmails(Guid[] identities, CancellationToken token = default);

    Task<Dictionary<string, Guid>> MapIdentitiesByEmails(string[] emails, CancellationToken token = default);

    Task<Dictionary<string, bool>> ValidateEmails(string[] emails, CancellationToken token = default);
}
