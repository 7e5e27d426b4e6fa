namespace EvriLix.Shared.Data.Exceptions.SyncEngine;

/// <summary>
/// We observed an issue where adding a subfolder to a user's root locker would cause the sync engine to get caught in
/// a loop where it starts syncing the folder over and over again.
/// </summary>
/// <param name="message"></param>
public class OperationSpinException(string message) : SyncEngineException(message);
