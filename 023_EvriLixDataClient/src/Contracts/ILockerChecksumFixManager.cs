namespace EvriLix.Data.Client.Contracts
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Tracks lockers marked broken and the fix for each, by locker id.
    /// </summary>
    public interface ILockerChecksumFixManager
    {
        void AddBrokenLocker(Guid lockerId);

        /// <summary>
        /// Whether any locker is currently being fixed.
        /// </summary>
        /// <returns>True if a locker is being fixed and false if it's not.</returns>
        bool IsFixRunning();

        bool IsLockerBeingFixed(Guid lockerId);

        bool IsLockerBroken(Guid lockerId);

        Task StartLockerFix(Guid lockerId);

        /// <summary>
        /// Reports a fix's outcome for the locker so its tracked state can be updated.
        /// </summary>
        Task HandleLockerFixCompletion(Guid lockerId, bool success);
    }
}
