/*
 * Carries a journal's id, its entry count and an R3 observable of progress values.
 */
using R3;

namespace EvriLix.Shared.Data.Models.V4;

public record CacheUpdateEvent(Guid JournalId, long EntriesCount, Observable<double> Progress);
