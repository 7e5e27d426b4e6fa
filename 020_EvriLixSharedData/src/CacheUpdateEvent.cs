/*
 * Carries a journal's Guid, its entry count and an R3 stream of progress values.
 */
using R3;

namespace EvriLix.Shared.Data;

public record CacheUpdateEvent(
    Guid JournalId,
    long EntriesCount,
    Observable<double> Progress);
