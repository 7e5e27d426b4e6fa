/*
 * Tracks native library handles by file name so they can be loaded once and closed again;
 * UnloadDlls resets closed entries to null, which lets a later LoadDlls open them anew.
 */
using EvriLix.SystemBase.Utils;
using static EvriLix.SystemBase.Utils.DllLoader;
using System.Collections.Generic;
using System.Linq;


namespace EvriLix.Analytics.LibMoose
{
    public static class MooseLibraryLoader
    {
        /// <summary>
        /// A null value means the library is not loaded; LoadDlls stores the handle it gets back.
        /// </summary>
        private static readonly Dictionary<string, SafeDllHandle?> MooseLibraryList = new()
        {
            { "moosedalneriocsharp.dll", null },
            { "moosedalnerio.dll", null },
            { "mooseworkercsharp.dll", null },
            { "mooseworker.dll", null },
            { "sqlite3.dll", null }
        };

        public static void LoadDlls()
        {
            // Reverse copies the entries before the loop runs, so writing into the dictionary
            // inside it does not break the enumeration.
            foreach (var pair in MooseLibraryList.Reverse())
            {
                if (pair.Value == null)
                {
                    // Entries already holding a handle are skipped, so repeated calls load each
                    // library once.
                    MooseLibraryList[pair.Key] = DllLoader.Init(typeof(MooseAppInitializer).Assembly, pair.Key);
                }
            }
        }

        public static void UnloadDlls()
        {
            foreach (var pair in MooseLibraryList.Reverse())
            {
                // A handle already closed is left in the dictionary, and because it is not null
                // LoadDlls will not reopen it.
                if (pair.Value?.IsClosed == false)
                {
                    pair.Value?.Close();
                    MooseLibraryList[pair.Key] = null;
                }
            }
        }
    }
}
