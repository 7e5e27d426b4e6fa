namespace EvriLix.Shared.Contracts
{
    /// <summary>
    /// A wrapper around the file flags and cloud filter API;
    ///
    /// There is a reduced ordered set of actions that should be executed in the exact order:
    ///         1) Select a file (or a folder) in the OS explorer
    ///         2) Check for EvriLix attributes and then check for the "dehydrated" file state
    ///         3) Mark the file as "in progress"
    ///         4) Mark the file as "in sink" (a base GUI state on a new file, but it was broken with file watching redesign - but the logic here is still relevant!)
    ///         5) Hydrate the file (retrieve it from the EvriLix service)
    ///         6) Clear the "in progress" mark (do not forget about any exceptions and execute this code still by using "finally" statements)
    /// </summary>
    public interface IFileHydrationHandler
    {
        /// The public method where the action ordering is granted:
        ///             Calls the following methods:
        ///             - IsFileDehydrated() which checks the attributes for the "dehydrated" state
        ///             - MarkFileAsInProgress()
        ///             - MarkNodeSyncedState()
        ///             - HydratePlaceholder()
        ///             and then clears the "in progress" state
        void EvaluateHydrationForPath(string filePath);
    }
}
