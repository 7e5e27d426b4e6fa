namespace EvriLix.Data.Enums
{
    /// <summary>
    /// The category of a sync error, as the cloud's sync results name it.
    /// </summary>
    public enum ErrorCategoryEnum
    {
        Unknown,
        Api,
        Locker,
        Database,
        Kms
    }
}
