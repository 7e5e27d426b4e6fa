using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;

namespace EvriLix.Application.Utils
{
    /// <summary>
    /// The main window's last bounds and state, read at start from the "EvriLixWindowSettings" file that
    /// ShellView writes on closing ("X;Y;Width;Height;State"); a missing or unreadable file gives the
    /// default size.
    /// </summary>
    public static class ScreenSettingsLoader
    {
        private const string WindowSettingsFileName = "EvriLixWindowSettings";
        private static readonly Rect DefaultWindowBounds = new Rect(0d, 0d, 1200d, 760d);

        public static event EventHandler WindowBoundsLoaded;

        public static Rect WindowBounds { get; private set; } = Rect.Empty;

        public static WindowState State { get; private set; } = WindowState.Normal;

        public static void LoadWindowBounds()
        {
            var bounds = DefaultWindowBounds;
            var state = WindowState.Normal;

            try
            {
                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly();
                if (storage.FileExists(WindowSettingsFileName))
                {
                    using (var stream = new IsolatedStorageFileStream(WindowSettingsFileName, FileMode.Open, storage))
                    using (var reader = new StreamReader(stream))
                    {
                        var values = reader.ReadLine()?.Split(';');
                        if (values?.Length == 5)
                        {
                            bounds = new Rect(double.Parse(values[0]), double.Parse(values[1]), double.Parse(values[2]), double.Parse(values[3]));
                            state = (WindowState)int.Parse(values[4]);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            State = state;
            WindowBounds = bounds;

            // The window that waits for the bounds sets them on its own thread.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                WindowBoundsLoaded?.Invoke(null, EventArgs.Empty);
                return;
            }

            dispatcher.BeginInvoke(new Action(() => WindowBoundsLoaded?.Invoke(null, EventArgs.Empty)));
        }

        public static Size GetTotalScreenSize()
        {
            return new Size(SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
        }
    }
}
