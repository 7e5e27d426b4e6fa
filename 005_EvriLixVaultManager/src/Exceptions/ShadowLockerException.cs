namespace EvriLix.VaultManager.Exceptions;

/// <summary>
/// Thrown when another device has uploaded a locker under the same name at the same time.
/// </summary>
internal class ShadowLockerException : Exception
{
    /// <summary>
    /// Intended usage: Developer is trying to upload a locker to cloud, but at the same time another device is uploading
    /// another locker over this locker, results in multiple lockers with the same name, which is possible in the backend,
    /// but should not be allowed by the clients.
    /// </summary>
    public ShadowLockerException() { }
}
