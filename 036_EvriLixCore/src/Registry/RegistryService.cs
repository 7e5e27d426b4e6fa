/*
 * Reads and writes per-user Windows registry settings: the Run entries that start the main app and
 * the tray app at logon, Explorer's hide-extensions flag, the taskbar theme and the default
 * browser's executable. Every member is static and opens the key it needs under HKEY_CURRENT_USER,
 * except the browser command, which is read from HKEY_CLASSES_ROOT. The Toggle methods add or
 * remove a Run entry, while the Update methods rewrite one only when it differs from the current
 * application path. ExtensionsOn caches its first registry read in a static field.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.Win32;

using EvriLix.Core.Functional;
using EvriLix.Core.Settings;

namespace EvriLix.Core.Registry
{
    public class RegistryService
    {
        private const string REGISTRY_PATH_TO_AUTO_RUN = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string EVRILIX_NAME = "EvriLix";
        private const string EVRILIX_SYSTRAY_NAME = "EvriLixSysTray";

        private const string REGISTRY_PATH_TO_EXTENSION_VISIBLITY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        private const string EXTENSION_VISIBILITY_KEY = "HideFileExt";

        private const string CURRENT_USER_WEB_ASSOCIATION_PATH = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
        private const string SHELL_OPEN_COMMAND_PATH = @"\shell\open\command";
        private const string PROGRAM_ID_KEY = "ProgId";

        private const string REGISTRY_PATH_TO_PERSONALIZE = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string SYSTEM_USES_LIGHT_THEME_KEY = "SystemUsesLightTheme";

        /// <summary>
        /// Null until the first ExtensionsOn read or assignment; after that the getter never
        /// consults the registry again.
        /// </summary>
        private static bool? _extensionsOn;

        public static bool ExtensionsOn
        {
            get
            {
                if (_extensionsOn.HasValue)
                {
                    return _extensionsOn.Value;
                }

                _extensionsOn = CheckExtensionVisibility();
                return _extensionsOn.Value;
            }
            // Assigning overrides the cached value only; nothing is written to the registry.
            set => _extensionsOn = value;
        }

        public static void ToggleAppAutoStart(bool autoStart)
        {
            RegistryKey registryKey = GetAutoRunRegistryKey();

            if (registryKey == null)
            {
                return;
            }

            // Enabling writes the current MainAppPath, replacing any older path under the same
            // name. Disabling deletes the value only when it exists, because the one-argument
            // DeleteValue throws for a missing name.
            if (autoStart)
            {
                registryKey.SetValue(EVRILIX_NAME, ApplicationSettings.MainAppPath);
            }
            else
            {
                if (registryKey.GetValueNames().Contains(EVRILIX_NAME))
                {
                    registryKey.DeleteValue(EVRILIX_NAME);
                }
            }
        }

        public static void ToggleSysTrayAppAutoStart(bool autoStart)
        {
            RegistryKey registryKey = GetAutoRunRegistryKey();

            if (registryKey == null)
            {
                return;
            }

            if (autoStart)
            {
                // Same add-or-remove pattern as ToggleAppAutoStart, under the tray app's own value
                // name.
                registryKey.SetValue(EVRILIX_SYSTRAY_NAME, ApplicationSettings.SysTrayAppPath);
            }
            else
            {
                if (registryKey.GetValueNames().Contains(EVRILIX_SYSTRAY_NAME))
                {
                    registryKey.DeleteValue(EVRILIX_SYSTRAY_NAME);
                }
            }
        }

        public static bool SystrayAutoStartEnabled()
        {
            RegistryKey registryKey = GetAutoRunRegistryKey();

            if (registryKey == null)
            {
                return false;
            }

            // Only presence counts; the stored path is not compared, so an entry pointing to an
            // old path still reports enabled.
            return registryKey.GetValueNames().Contains(EVRILIX_SYSTRAY_NAME);
        }

        public static bool EvriLixAutoStartEnabled()
        {
            RegistryKey registryKey = GetAutoRunRegistryKey();

            if (registryKey == null)
            {
                return false;
            }

            return registryKey.GetValueNames().Contains(EVRILIX_NAME);
        }

        public static void UpdateEvriLixAutoStart()
        {
            RegistryKey registryKey = GetAutoRunRegistryKey();

            if (registryKey == null)
            {
                return;
            }

            // The pattern fails for a missing or non-string value, so those cases are rewritten
            // too, as is a string holding a different path. Unlike the Toggle method, this creates
            // the entry even if it was absent.
            if (!(registryKey.GetValue(EVRILIX_NAME) is string value) || value != ApplicationSettings.MainAppPath)
            {
                registryKey.SetValue(EVRILIX_NAME, ApplicationSettings.MainAppPath);
            }
        }

        public static void UpdateSystrayAutoStart()
        {
            RegistryKey registryKey = GetAutoRunRegistryKey();

            if (registryKey == null)
            {
                return;
            }

            if (!(registryKey.GetValue(EVRILIX_SYSTRAY_NAME) is string value) || value != ApplicationSettings.SysTrayAppPath)
            {
                registryKey.SetValue(EVRILIX_SYSTRAY_NAME, ApplicationSettings.SysTrayAppPath);
            }
        }

        /// <summary>
        /// Opened writable; returns null when the Run key is absent, which every caller treats as
        /// "do nothing" or "disabled". The key is never disposed.
        /// </summary>
        /// <summary>
        /// True when the taskbar (where the tray icon shows) uses the light theme; false when the
        /// value is missing, as on Windows versions whose taskbar is always dark.
        /// </summary>
        public static bool IsLightTheme()
        {
            using (RegistryKey personalizeKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REGISTRY_PATH_TO_PERSONALIZE, false))
            {
                // Only an int value other than 0 counts as light. A missing key, a missing value
                // or another value type yields false.
                return personalizeKey?.GetValue(SYSTEM_USES_LIGHT_THEME_KEY) is int value && value != 0;
            }
        }

        private static RegistryKey GetAutoRunRegistryKey() => Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REGISTRY_PATH_TO_AUTO_RUN, true);

        public static bool CheckExtensionVisibility()
        {
            var registryValue = Microsoft.Win32.Registry.CurrentUser
                ?.OpenSubKey(REGISTRY_PATH_TO_EXTENSION_VISIBLITY)?
                .GetValue(EXTENSION_VISIBILITY_KEY);

            // A missing key or value is treated as extensions hidden.
            if (registryValue == null)
            {
                return false;
            }

            // HideFileExt is 0 when Explorer shows extensions, so 0 maps to true.
            return (int)registryValue == 0;
        }

        public static bool GetPathToDefaultBrowser(out string browserPath)
        {
            try
            {
                using (RegistryKey userChoiceKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CURRENT_USER_WEB_ASSOCIATION_PATH, false))
                {
                    // The ProgId of the user's http handler names the class whose
                    // shell\open\command key, under HKEY_CLASSES_ROOT, holds the launch command.
                    string progId = userChoiceKey.GetValue(PROGRAM_ID_KEY).ToString();

                    using (RegistryKey webOpenCommandKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(progId + SHELL_OPEN_COMMAND_PATH, false))
                    {
                        // The key's default value holds the full launch command line.
                        string commandValue = (string)webOpenCommandKey.GetValue(string.Empty);

                        // The lookarounds take the shortest text after the first double quote up
                        // to the next one. A command such as "C:\Apps\b.exe" -- "%1" yields
                        // C:\Apps\b.exe, while an unquoted command gives no match and false.
                        var regex = new Regex(@"(?<=\"").*?(?=\"")");
                        Match match = regex.Match(commandValue);

                        browserPath = match.Success ? match.Value : string.Empty;

                        return match.Success;
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Reached only after an exception was caught, for example when a missing key leaves a
            // null that is then used. The success paths return inside the using blocks.
            browserPath = null;
            return false;
        }
    }
}
