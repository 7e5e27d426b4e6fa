/*
 * Exception type that adds nothing beyond the base Exception's data.
 */
using System;

namespace EvriLix.Shared.Data.Exceptions;

public class QuotaExceededException : Exception;
