/*
 * Exception built from a message, or wrapping a cause under the fixed message "File tree update
 * failed.".
 */
using System;

namespace EvriLix.Shared.Data;

public class FileTreeUpdateException : Exception
{
    public FileTreeUpdateException(string message) : base(message)
    {
    }
    
    public FileTreeUpdateException(Exception inner) : base("File tree update failed.", inner)
    {
    }
}
