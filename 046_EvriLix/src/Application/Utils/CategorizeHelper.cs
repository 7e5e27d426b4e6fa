/*
 * Maps a file extension to a category name using the extension table in global settings. It falls
 * back to "other" when the table is null or when no category lists the extension.
 */
using System;
using System.Linq;
using EvriLix.Core.Settings;

namespace EvriLix.Application.Utils
{
    public static class CategorizeHelper
    {
        public static string GetCategory(string extension)
        {
            var extensionCategories = SettingsManager.GlobalSettings.ExtensionCategories.Value;
            if (extensionCategories == null)
            {
                return "other";
            }

            foreach (var categoryExtensions in extensionCategories)
            {
                // Each stored extension gets a dot in front before a case-insensitive compare, so
                // ".PDF" matches a stored "pdf". The first matching category, in the table's
                // enumeration order, wins.
                if (categoryExtensions.Value.Any(ext => extension.Equals($".{ext}", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return categoryExtensions.Key;
                }
            }

            return "other";
        }
    }
}
