/*
 * Nine outcomes numbered 0 to 8; default(TraceResolution) is InPlace.
 */
namespace ralveria;

public enum TraceResolution
{
    InPlace = 0,
    SoftDeleted = 1,
    HardDeleted = 2,
    Moved = 3,
    Mounted = 4,
    Restored = 5,
    LostAccess = 6,
    NotFound = 7,
    ConnectivityRequired = 8,
}
