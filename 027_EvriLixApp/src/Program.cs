using Microsoft.Extensions.Logging;
using EvriLix.App.Services;
using EvriLix.Logging;
using EvriLix.Resources;
using BrareVan.AppHost.Common;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace EvriLix.App;

internal static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // EvriLix does not utilize the stylus.
        // This switch must be set in Main() before any window or application-initialization code runs.
        DisableStylusSupport();

        // Sets the default culture (en-US)
        InitializeDefaultCulture();

        // Configure Logger
        LoggerConfigurer.ConfigureLogger();

        var logger = LoggerProvider.CreateLogger("Program");

        logger.LogInformation("Process starting. Name: `{Name}`", Path.GetFileName(Environment.ProcessPath));
        logger.LogDebug("Args: `{Args}`", string.Join(' ', args));

        // Disposed when Main returns, so the instance claim is held for the whole run of the app,
        // including every later launch forwarded to it.
        using var singleInstanceApp = new SingleInstanceDesktopApp();

        // When another instance already owns the claim, this process exits with 0 and starts no
        // application code.
        if (!singleInstanceApp.TryClaimInstance(args))
        {
            return 0;
        }

        // Later launches are passed to the runner so the running instance can react to them
        // instead of starting a second copy.
        RunApp(new LaunchInputs
        {
            StartupArgs = args,
            SubsequentLaunches = singleInstanceApp.SubsequentLaunches,
        });

        return 0;
    }

    private static readonly DalneRioRunner _appRunner = new();

    private const string DEFAULT_CULTURE_NAME = "en-US";

    public static void RunApp(LaunchInputs args)
    {
        // Any start-up failure ends here; RunApp never rethrows, so Main still returns 0.
        try
        {
            _appRunner.Run(args);
        }
        catch (Exception e)
        {
            var logger = LoggerProvider.CreateLogger(typeof(Program).FullName);
            logger.LogCritical(e, "Exception encountered when starting application");

            // The result is ignored: a failure that is not a loader failure is only logged and
            // shows no message.
            TryReportDamagedInstall(e);
        }
    }

    /// <summary>
    /// Shows a plain Win32 message box when the exception chain shows that a bundled
    /// native library or a NuGet dependency failed to load.
    ///
    /// A half-updated installation - say, a newer C++ DLL next to an older assembly -
    /// makes .NET's type initializer fail with
    /// TypeInitializationException ("The type initializer for 'MediatR.Mediator' threw an exception").
    /// That outer exception gives no hint of the real cause; the missing file only shows up
    /// as the `FileNotFoundException`/`BadImageFormatException` in the cause chain, and that
    /// is logged for bug reports only.
    /// </summary>
    /// <returns>true when the exception was recognized as a damaged installation.</returns>
    internal static bool TryReportDamagedInstall(Exception exception)
    {
        // Yields null when nothing in the cause chain names an unloadable file, so no message box
        // is shown.
        var failure = FindLoaderFailure(exception);
        if (failure is null)
        {
            return false;
        }
        var (unloadableFile, details) = failure.Value;

        // The message box is shown only once.
        if (Interlocked.Exchange(ref _damagedInstallReported, 1) == 0)
        {
            ShowDamagedInstallMessage(unloadableFile, details);
        }
        return true;
    }

    /// <summary>
    /// Looks through the exception and all of its inner exceptions for a loader failure
    /// that names the DLL or assembly which could not be loaded.
    /// </summary>
    internal static (string UnloadableFile, string Details)? FindLoaderFailure(Exception exception)
    {
        // Walks from the outermost exception inward and returns the first match, so the outermost
        // loader failure wins over deeper ones.
        for (var current = exception; current != null; current = current.InnerException)
        {
            var unloadableFile = current switch
            {
                FileNotFoundException fileNotFound => fileNotFound.FileName,
                FileLoadException fileLoad => fileLoad.FileName,
                BadImageFormatException badImage => badImage.FileName,
                DllNotFoundException => NameFromLoaderMessage(current.Message),
                _ => null,
            };

            // An empty or whitespace file name does not count as a match; the search goes on to
            // the inner exception.
            if (!string.IsNullOrWhiteSpace(unloadableFile))
            {
                return (unloadableFile, current.Message);
            }
        }

        return null;
    }

    /// <summary>
    /// Extracts a file name out of loader messages such as
    /// "Unable to load DLL 'StateModifier.dll' or one of its dependencies: ...".
    /// </summary>
    private static string NameFromLoaderMessage(string message)
    {
        // Without a quote the whole message is returned, so the caller still gets a non-empty
        // name.
        var start = message.IndexOf('\'');
        if (start < 0)
        {
            return message;
        }

        var end = message.IndexOf('\'', start + 1);
        // Needs at least one character between the quotes; for "'a.dll'" start is 0, end is 6 and
        // the result is "a.dll". Two adjacent quotes or a missing closing quote return the whole
        // message.
        return end > start + 1 ? message[(start + 1)..end] : message;
    }

    private static void ShowDamagedInstallMessage(string unloadableFile, string details)
    {
        var message = "EvriLix cannot start. Part of the installation is missing or damaged:" +
            $"{Environment.NewLine}{Environment.NewLine}{unloadableFile}{Environment.NewLine}{Environment.NewLine}" +
            "Repair or reinstall EvriLix. If the problem continues, contact EvriLix support.";
        // For DllNotFoundException without quotes the name equals the message, so the details
        // would only repeat it.
        if (details != unloadableFile)
        {
            message += $"{Environment.NewLine}{Environment.NewLine}Details:{Environment.NewLine}{details}";
        }

        // A native message box with no owner window, since WPF may be the part that failed to
        // load.
        PInvoke.MessageBox(HWND.Null, message, "EvriLix", MESSAGEBOX_STYLE.MB_OK | MESSAGEBOX_STYLE.MB_ICONERROR | MESSAGEBOX_STYLE.MB_SETFOREGROUND);
    }

    // Set once a damaged installation is reported, so the message box
    // cannot appear more than once.
    private static int _damagedInstallReported;

    private static void DisableStylusSupport()
    {
        // AppContext switches are read when WPF input is initialized, so the call must come before
        // any window is created.
        AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.DisableStylusAndTouchSupport", true);
    }

    private static void InitializeDefaultCulture()
    {
        // Only the main thread is changed here; threads started later keep their own culture
        // settings.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(DEFAULT_CULTURE_NAME, true);
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(DEFAULT_CULTURE_NAME, true);
    }
}
