/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class FileEncryptionException : Exception
{
    public FileEncryptionException(string message) : base(message)
    {
    }
}
