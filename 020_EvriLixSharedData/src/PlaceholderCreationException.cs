/*
 * Wraps the exception raised while creating a placeholder, naming the path string the caller
 * supplied.
 */
using System;

namespace EvriLix.Shared.Data;

public class PlaceholderCreationException : Exception
{
    public PlaceholderCreationException(string obfuscatedPath, Exception innerException) 
: base($"Error encountered when creating placeholder for file `{obfuscatedPath}`", innerException)
    {
    }
}
