/*
 * Exception for a failed updater capabilities request, whose message embeds the IPC error code and
 * detail text.
 */
using System;

using BrareVan.Communication.Ipc.Annotations;

namespace EvriLix.Updater.Exceptions;

public class UpdaterCapabilitiesException(ErrorCode errorCode, string errorDetail) : Exception($"Failed getting updater capabilities. Error code - {errorCode}, details - {errorDetail}")
{
}
