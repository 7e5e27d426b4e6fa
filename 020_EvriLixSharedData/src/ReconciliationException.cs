using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Exception class for synchronization related to Reconciliation.
///
/// This exception should not be thrown directly by the RalveRia, its used to wrap the underlying
/// RalveRia and c# exceptions which get generated during the reconciliation process.
///
/// The purpose of it is to group and provide standard interface for exceptions which get thrown
/// during reconciliation.
/// </summary>
public class ReconciliationException : Exception
{
    public ReconciliationException(string obfuscatedPath, Exception innerException) 
: base($"Reconciliation failed for file `{obfuscatedPath}`", innerException)
    {
    }
}
