/*
 * Plain exception that always wraps a cause alongside a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class MigrationSyncRootUpdateException : Exception
{
    public MigrationSyncRootUpdateException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
