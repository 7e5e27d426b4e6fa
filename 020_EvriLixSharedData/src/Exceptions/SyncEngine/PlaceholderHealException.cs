/*
 * Sync engine error carrying only a message; it can be caught as SyncEngineException.
 */
namespace EvriLix.Shared.Data.Exceptions.SyncEngine;

public class PlaceholderHealException(string message) : SyncEngineException(message);
