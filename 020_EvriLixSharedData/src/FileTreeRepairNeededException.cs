/*
 * Exception with no custom message; its type alone signals the condition.
 */
using System;

namespace EvriLix.Shared.Data;

public class FileTreeRepairNeededException : Exception
{
    public FileTreeRepairNeededException() : base()
    {
    }
}
