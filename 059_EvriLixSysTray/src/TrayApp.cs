/*
 * Runs the system tray process as a single instance. The constructor prepares runtime settings
 * before anything reads them, and Main then takes a named mutex built from the assembly GUID. A
 * second instance only forwards its launch arguments, so --launchMainApp can still open the main
 * app, and exits with 0. The first instance stores itself and the UI dispatcher statically, runs
 * the Windows Forms loop on a SystrayApplicationContext, and at its first idle moment processes
 * the arguments and builds the main menu. Fatal startup errors are logged and give exit code -2.
 */
using EvriLix.SysTray.Services;

namespace EvriLix.SysTray
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;

    using Melranex.Common.Classes;
    using Melranex.Common.Interfaces;
    using Melranex.Common.Remoting;
    using EvriLix.Core.Extensions;
    using EvriLix.Data.Enums;
    using EvriLix.Logging;
    using EvriLix.Shared.Contracts;
    using EvriLix.Logging.Interfaces;
    using EvriLix.SysTray.IoC;
    using EvriLix.SysTray.Services;
    using EvriLix.SysTray.Utils;

    using Application = System.Windows.Forms.Application;

    public class TrayApp : SingletonMarshalByRefObject, IApplication
    {
        private const AppType CURRENT_APP_TYPE = AppType.SysTray;

        /// <summary>
        /// Created lazily by GetSystrayContext and reused, so the message loop and the idle handler
        /// share one context.
        /// </summary>
        private static SystrayApplicationContext _systrayApplicationContext;

        public static TrayApp ActiveInstance { get; private set; }

        public static System.Windows.Threading.Dispatcher MainThreadDispatcher { get; private set; }

        public string[] LaunchArguments { get; private set; }

        public string AppName { get; }

        public Version AppVersion { get; }

        public event EventHandler<AppReadyEventArgs> AppReady;

        public event EventHandler<CheckForUpdatesEventArgs> CheckForUpdates;

        public event EventHandler RequestRestart;

        public TrayApp()
        {
            // Must run first, because it initializes ApplicationSettings, which the two following
            // lines read.
            InitializeCLR();

            this.AppName = this.GetAppName();

            this.AppVersion = Core.Functional.ApplicationSettings.AssemblyVersion;
        }

        public int Main(string[] args)
        {
            this.LaunchArguments = args;

            Mutex appMutex = null;
            MelranexLogger logger = null;

            try
            {
                string guidGlobalString = ((GuidAttribute) Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value;
                // A name without a Global\ prefix lives in the session namespace, so the
                // single-instance check applies per user session.
                appMutex = new Mutex(false, guidGlobalString);

                logger = GetLogger();

                try
                {
                    // A zero timeout makes this a non-blocking test, and false means another
                    // process holds the mutex.
                    if (!appMutex.WaitOne(0, false))
                    {
                        logger.Info("Tray app: mutex is already occupied, terminating.");
                        ProcessApplicationStartParameters(args);
                        return Terminate();
                    }
                }
                catch (AbandonedMutexException)
                {
                    // The previous owner ended without releasing the mutex, but the exception
                    // still grants ownership to this thread, so startup continues.
                    logger?.Warning("Detected abandoned application mutex. Guess we're the owner now, attempting to continue...");
                }

                return RunTrayApp(appMutex);
            }
            finally
            {
                // Runs both for the second-instance exit and after the message loop ends.
                logger?.FlushOnExit();
                appMutex?.Close();
            }
        }

        private int RunTrayApp(Mutex appMutex)
        {
            TrayApp.ActiveInstance = this;
            // Captured on the thread that will run the message loop, so other code can marshal
            // work back to it.
            TrayApp.MainThreadDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            try
            {
                SysTrayEventsLogging.Configure();

                // Deferred startup work waits until the loop first goes idle, after the context is
                // created and messages flow.
                Application.Idle += OnApplicationIdle;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until the application context exits, and only then is 0 returned.
                Application.Run(GetSystrayContext());

                return 0;
            }
            catch (ReflectionTypeLoadException rt)
            {
                //if an assembly version mismatch is encountered, we need to report that information as precisely as possible
                var logger = GetLogger();
                // Types holds null for each type that failed to load, so those print as `<null>`,
                // giving for example `TrayApp`, `<null>`.
                var typeNames = rt.Types?.Select(t => "`" + (t?.Name ?? "<null>") + "`");
                logger?.Fatal(rt, "Unhandled type load error for types " + string.Join(", ", typeNames ?? Array.Empty<string>()));
                foreach (var loaderException in rt.LoaderExceptions)
                {
                    logger?.Fatal(loaderException, "Inner LoaderException");
                }
                // Type load failures are only logged, while the general handler below also sends
                // the error to the reporter; both return -2.
                return -2;
            }
            catch (Exception e)
            {
                GetLogger()?.Fatal(e, "Unhandled application error");
                SendToReporterSafe(e);
                return -2;
            }
            finally
            {
                // This is reached only after WaitOne succeeded or reported abandonment, and both
                // make this thread the owner, which ReleaseMutex requires.
                appMutex?.ReleaseMutex();
            }
        }

        public int Terminate()
        {
            return 0;
        }

        public void UpdateDownloaded(UpdateEventArgs updateEventArgs)
        {
            //NOP
        }

        public void UpdateFound(UpdateEventArgs e)
        {
            //NOP
        }

        public void NoUpdatesFound()
        {
            //NOP
        }

        public void UpdateInstalled()
        {
            //NOP
        }

        public void UpdateRequiresReboot()
        {
            //NOP
        }

        public void UpdateRequiresAppShutdown(UpdateInfo updateInfo)
        {
            //NOP
        }

        public void UpdateCancelled()
        {
            //NOP
        }

        private static void InitializeCLR()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;

            // Sets the UI culture to invariant for the current thread and as the default for
            // threads created later.
            CultureInfo.DefaultThreadCurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            // Registers NamedPipesAsyncIoErrorCallback to decide which errors in async pipe
            // callbacks may be ignored.
            EvriLix.SystemBase.Utils.NamedPipeServerStreamPatcher.PatchAsyncIoCallbacks(NamedPipesAsyncIoErrorCallback);

            string assemblyPath = Application.ExecutablePath;
            string assemblyDir = SystemBase.IO.GetDirectoryName(assemblyPath);
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly returns null when the process was started from unmanaged code. The
            // fallback then uses this class's assembly and its directory, and sets that assembly
            // as the WPF resource assembly.
            if (entryAssembly != null)
            {
                Core.Functional.ApplicationSettings.Initialize(entryAssembly, assemblyPath, assemblyDir,
                    CURRENT_APP_TYPE);
            }
            else
            {
                try
                {
                    var assembly = Assembly.GetAssembly(typeof(TrayApp));
                    assemblyDir = SystemBase.IO.GetDirectoryName(assembly.Location);

                    Core.Functional.ApplicationSettings.Initialize(assembly, assemblyPath, assemblyDir,
                        CURRENT_APP_TYPE);

                    System.Windows.Application.ResourceAssembly = assembly;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// This method will be called whenever an error occurs inside an asynchronous named pipe I/O callback.
        /// It decides whether the exception can be ignored (return <see langword="true"/>) or not (return <see langword="false"/>).
        /// </summary>
        /// <param name="ex">The exception thrown inside the callback.</param>
        /// <returns><see langword="true"/>, if the Exception was acceptable, otherwise <see langword="false"/>.</returns>
        private static bool NamedPipesAsyncIoErrorCallback(Exception ex)
        {
            ((IMelranexLogger)GetLogger())?.Error("Error thrown inside the AsyncIoCallback.", ex);
            // Only an IOException, either directly or as the inner exception of a
            // TargetInvocationException, counts as acceptable, and the logging above happens in
            // every case.
            if (ex is IOException)
                return true;

            var tie = ex as TargetInvocationException;
            if (tie != null && tie.InnerException is IOException)
                return true;
            return false;
        }

        private static SystrayApplicationContext GetSystrayContext()
        {
            if (_systrayApplicationContext != null)
            {
                return _systrayApplicationContext;
            }

            _systrayApplicationContext = new SystrayApplicationContext();
            return _systrayApplicationContext;
        }

        private string GetAppName()
        {
            string[] nameParts = Core.Functional.ApplicationSettings.EntryAssembly.FullName.Split(',');
            // The assembly full name starts with the simple name before the first comma, so
            // "EvriLixSysTray, Version=..., Culture=neutral" yields EvriLixSysTray.
            return nameParts.Length < 1 ? "EvriLixSysTray" : nameParts[0];
        }

        private void FireRequestRestart(EventArgs e)
        {
            RequestRestart?.Invoke(this, e);
        }

        private void OnApplicationIdle(object sender, EventArgs e)
        {
            // Idle fires each time the message queue empties, so the handler unsubscribes itself
            // in order to run only once.
            Application.Idle -= OnApplicationIdle;

            // Argument processing is handed to TaskRunner, separate from the menu setup that
            // follows on this thread.
            Core.Functional.TaskRunner.Run(ProcessApplicationStartParameters, this.LaunchArguments);

            GetSystrayContext().InitializeMainMenu();
        }

        private static void ProcessApplicationStartParameters(string[] arguments)
        {
            if (arguments == null || arguments.Length < 1)
            {
                return;
            }

            var argList = new List<string>(arguments);

            // Only the first case-insensitive --launchMainApp matters: it is removed and the rest
            // are forwarded. For example, ["--launchMainApp", "-x"] opens the main app with
            // ["-x"], and without that flag nothing happens.
            for (int i = 0; i < argList.Count; i++)
            {
                if (argList[i].EqualsIgnoringCase("--launchMainApp"))
                {
                    GetLogger().Info("Tray app: launching client application.");

                    argList.RemoveAt(i);

                    MainApplicationControlHelper.OpenMainApp(argList.ToArray());

                    return;
                }
            }
        }

        private static MelranexLogger GetLogger()
        {
            return MelranexLoggerInitializer.GetInstance();
        }

        private static void SendToReporterSafe(Exception e)
        {
            try
            {
                var reporter = AutofacInitializer.GetInstance<IBugsnagErrorLogger>();
                // Any failure to resolve or call the reporter is swallowed, so it cannot mask the
                // original error or the -2 exit code.
                reporter.Unhandled(e);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Public entry point that raises RequestRestart for any subscribers, and does nothing if
        /// there are none.
        /// </summary>
        public void DoRequestRestart()
        {
            FireRequestRestart(EventArgs.Empty);
        }
    }
}
