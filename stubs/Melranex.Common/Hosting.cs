// Stand-in for the maker's shared library Melranex.Common (not served): what a hosted application (EvriLix's
// MelranexApp, the tray's TrayApp) and its hosting updater hand each other. The host is not part of this
// project; these are the types both sides name.
using System;

namespace Melranex.Common.Remoting
{
    /// <summary>The base of an object that its host reaches across an application boundary, one per process.</summary>
    public abstract class SingletonMarshalByRefObject : MarshalByRefObject
    {
    }
}

namespace Melranex.Common.Interfaces
{
    using Melranex.Common.Classes;

    /// <summary>What the hosting updater drives: the run, and the update notifications it relays.</summary>
    public interface IApplication
    {
        event EventHandler<AppReadyEventArgs> AppReady;

        event EventHandler<CheckForUpdatesEventArgs> CheckForUpdates;

        event EventHandler RequestRestart;

        int Main(string[] args);

        int Terminate();

        void UpdateDownloaded(UpdateEventArgs updateEventArgs);

        void UpdateFound(UpdateEventArgs e);

        void NoUpdatesFound();

        void UpdateInstalled();

        void UpdateRequiresReboot();

        void UpdateRequiresAppShutdown(UpdateInfo updateInfo);

        void UpdateCancelled();
    }
}

namespace Melranex.Common.Classes
{
    /// <summary>An update on offer: its version, the installer's path, and its title and description.</summary>
    [Serializable]
    public class UpdateInfo
    {
        public UpdateInfo(Version version, string path, string title, string description)
        {
            Version = version;
            Path = path;
            Title = title;
            Description = description;
        }

        public Version Version { get; }

        public string Path { get; }

        public string Title { get; }

        public string Description { get; }
    }

    /// <summary>An update found or downloaded; the handler answers whether to install it.</summary>
    [Serializable]
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(UpdateInfo updateInfo)
        {
            UpdateInfo = updateInfo;
        }

        public UpdateInfo UpdateInfo { get; }

        public bool InstallUpdate { get; set; }
    }

    /// <summary>The certificate that the updater requires the update's installer to be signed with.</summary>
    [Serializable]
    public class Certification
    {
        public string CertificateName { get; set; }

        public string CertificateThumbprint { get; set; }

        public string IssuerOid { get; set; }
    }

    /// <summary>The application is ready: when and where the updater looks for updates, on which channel.</summary>
    [Serializable]
    public class AppReadyEventArgs : EventArgs
    {
        public AppReadyEventArgs(int initialCheckDelaySeconds, int delayBetweenChecksSeconds, string updateUrl, string updateChannel)
        {
            InitialCheckDelaySeconds = initialCheckDelaySeconds;
            DelayBetweenChecksSeconds = delayBetweenChecksSeconds;
            UpdateUrl = updateUrl;
            UpdateChannel = updateChannel;
        }

        public int InitialCheckDelaySeconds { get; }

        public int DelayBetweenChecksSeconds { get; }

        public string UpdateUrl { get; }

        public string UpdateChannel { get; }

        public Certification Certification { get; set; }
    }

    /// <summary>The user asks the updater to look for updates now.</summary>
    [Serializable]
    public class CheckForUpdatesEventArgs : EventArgs
    {
        public CheckForUpdatesEventArgs(string updateChannel)
        {
            UpdateChannel = updateChannel;
        }

        public string UpdateChannel { get; }
    }
}

namespace Melranex.Common.Utils
{
    public static class WindowsRestartHelper
    {
        /// <summary>Restarts Windows now.</summary>
        public static void Restart() =>
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("shutdown", "/r /t 0")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
            });
    }
}
