namespace EvriLix.Data.Update.Enums
{
    /// <summary>
    /// The user's answer to an offered update, returned to the caller of AppUpdatesFound.
    /// </summary>
    public enum UpdateAction
    {
        None = 0,
        Cancel = 1,
        Download = 2,
        Install = 3,
        PostponeUntilRestart = 4,
        // The name that 046's UpdateMessagingService answers a declined update with.
        Ignore = Cancel,
    }
}
