/*
 * Five outcomes numbered 0 to 4; default(TraceBackResolution) is InPlace.
 */
namespace ralveria;

public enum TraceBackResolution
{
    InPlace = 0,
    Found = 1,
    NotFound = 2,
    MissingJournalAccess = 3,
    ConnectivityRequired = 4,
}
