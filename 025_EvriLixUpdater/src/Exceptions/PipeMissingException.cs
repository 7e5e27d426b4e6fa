/*
 * Exception with a fixed message for when the named pipe cannot be found.
 */
using System;

namespace EvriLix.Updater.Exceptions;

public class PipeMissingException() : Exception("Failed finding melranex-updater named pipe.")
{
}
