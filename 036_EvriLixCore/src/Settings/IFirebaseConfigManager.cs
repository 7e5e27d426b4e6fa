using System;
using System.Collections.Generic;
using EvriLix.Data.Models;

namespace EvriLix.Core.Settings
{
    /// <summary>
    /// The remote config: its values are read once, on first use.
    /// </summary>
    public interface IFirebaseConfigManager
    {
        /// <summary>
        /// The onboarding tips, or null when the remote config holds none.
        /// </summary>
        Lazy<IEnumerable<OnboardingItem>> OnboardingItems { get; }

        /// <summary>
        /// The file categories of the analytics events (category to extensions, without the dot), or
        /// null when the remote config holds none.
        /// </summary>
        Lazy<Dictionary<string, string[]>> ExtensionCategories { get; }
    }
}
