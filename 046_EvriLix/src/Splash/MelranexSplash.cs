using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvriLix.Splash
{
    /// <summary>
    /// The window shown while the app starts: the product's name on a plain ground, on a UI thread of its
    /// own, so that it is drawn while the app's thread is still starting.
    /// </summary>
    public static class MelranexSplash
    {
        private static readonly object Sync = new object();
        private static Dispatcher _dispatcher;
        private static Window _window;

        public static void Show()
        {
            lock (Sync)
            {
                if (_dispatcher != null)
                {
                    return;
                }

                using var shown = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    _window = new Window
                    {
                        WindowStyle = WindowStyle.None,
                        ResizeMode = ResizeMode.NoResize,
                        ShowInTaskbar = false,
                        Topmost = true,
                        Width = 360,
                        Height = 200,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Content = new TextBlock
                        {
                            Text = "EvriLix",
                            FontSize = 32,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                    };
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    _window.Show();
                    shown.Set();
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                shown.Wait();
            }
        }

        public static void Hide()
        {
            Dispatcher dispatcher;
            Window window;
            lock (Sync)
            {
                dispatcher = _dispatcher;
                window = _window;
                _dispatcher = null;
                _window = null;
            }

            dispatcher?.BeginInvoke(() =>
            {
                window.Close();
                dispatcher.InvokeShutdown();
            });
        }
    }
}
