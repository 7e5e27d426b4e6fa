namespace EvriLix.SyncEngine.Core.RunState;

/// <summary>
/// Both resume kinds end the pause that Suspending started.
/// </summary>
internal enum PowerEvent
{
    Suspending,      // OS is suspending the system
    ResumedByUser,   // resumed via user interaction (ppaResumedByUserInteraction)
    ResumedAutomatic, // resumed automatically (ppaResumedAutomatically)
}
