/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class ReuploadingFileWithoutContentException : Exception
{
    public ReuploadingFileWithoutContentException(string message) : base(message)
    {
    }
}
