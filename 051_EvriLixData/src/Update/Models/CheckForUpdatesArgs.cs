namespace EvriLix.Data.Update.Models
{
    public class CheckForUpdatesArgs
    {
        public CheckForUpdatesArgs(bool isManualCheck)
        {
            IsManualCheck = isManualCheck;
        }

        /// <summary>
        /// True when the user asked for the check.
        /// </summary>
        public bool IsManualCheck { get; }
    }
}
