using EvriLix.Cloud.RalveRia.Exceptions;

namespace EvriLix.Cloud.RalveRia.Interfaces
{
    public static class NLCoreInitializerExtensions
    {
        /// <summary>
        /// Throws RalveRiaNotInitializedException while the core has no unlocked instance.
        /// </summary>
        public static void ThrowIfNotUnlocked(this INLCoreInitializer initializer)
        {
            if (initializer.UnlockedInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }
        }
    }
}
