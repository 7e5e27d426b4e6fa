/*
 * Parameterless exception with no custom message; the type alone identifies the failure.
 */
using System;

namespace EvriLix.Shared.Data;

public class SyncRootLockedForMigrationException : Exception
{
    public SyncRootLockedForMigrationException() { }
}
