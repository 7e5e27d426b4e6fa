/*
 * Exception for a failed product registration, whose message embeds the IPC error code and detail
 * text.
 */
using System;

using BrareVan.Communication.Ipc.Annotations;

namespace EvriLix.Updater.Exceptions;

public class ProductRegistrationException(ErrorCode errorCode, string errorDetail)
    : Exception($"Failed registering EvriLix product. Error code - {errorCode}, details - {errorDetail}")
{
}
