/*
 * Exception for a failed update check, whose message embeds the IPC error code and detail text.
 */
using System;

using BrareVan.Communication.Ipc.Annotations;

namespace EvriLix.Updater.Exceptions;

public class UpdateCheckException(ErrorCode errorCode, string errorDetail)
    : Exception($"Failed checking for app update. Error code - {errorCode}, details - {errorDetail}")
{
}
