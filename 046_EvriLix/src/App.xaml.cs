using System;
using System.Threading.Tasks;
using System.Windows.Interop;

namespace EvriLix {
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App {
    private static MelranexApp _app;

    [STAThread]
    public static void Main(string[] args) {
      Environment.ExitCode = new MelranexApp().Main(args);
    }

    /// <summary>
    /// Caches ActiveInstance on first use; calls are dropped until a MelranexApp is running.
    /// </summary>
    public async Task InvokeRunningInstance(string[] args) {
      if (_app == null && MelranexApp.ActiveInstance != null) {
        _app = MelranexApp.ActiveInstance;
      }
      if (_app != null) {
        await _app.InvokeRunningInstance(args);
      }
    }
  }
}
