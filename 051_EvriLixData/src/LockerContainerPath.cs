using System;

namespace EvriLix.Data
{
    /// <summary>
    /// A locker's folder carries the ".locker" extension on disk; the user sees its name without it.
    /// These turn a name or a path into one form or the other.
    /// </summary>
    public static class LockerContainerPath
    {
        public const string Extension = ".locker";

        public static bool HasExtension(string path)
        {
            return !string.IsNullOrEmpty(path)
                && path.TrimEnd('\\', '/').EndsWith(Extension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds the extension to a name or path that lacks it; a blank one is returned as it is.
        /// </summary>
        public static string Extended(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || HasExtension(path))
            {
                return path;
            }

            return path.TrimEnd('\\', '/') + Extension;
        }

        /// <summary>
        /// Removes the extension from a name or path that has it.
        /// </summary>
        public static string Unextended(string path)
        {
            if (!HasExtension(path))
            {
                return path;
            }

            var trimmed = path.TrimEnd('\\', '/');
            return trimmed.Substring(0, trimmed.Length - Extension.Length);
        }

        /// <summary>
        /// The locker's name, as the user sees it, from its folder's path.
        /// </summary>
        public static string GetUnextendedName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            var trimmed = path.TrimEnd('\\', '/');
            return Unextended(trimmed.Substring(trimmed.LastIndexOfAny(new[] { '\\', '/' }) + 1));
        }
    }
}
