namespace EvriLix.Shared.Data
{
    public enum ExceptionSeverity
    {
        /// <summary>
        /// Members rise in severity, so severity &gt;= Warning selects Warning, Error and Critical.
        /// </summary>
        Debug,
        Info,
        Warning,
        Error,
        Critical,

        // The name that EvriLix.Core's unobserved task exception watcher uses.
        Fatal = Critical,

        // The name that the sync root registration uses for a failure it reports and then closes on.
        High = Error,
    }
}
