using System;

namespace PelmeVik.Flare.Net.Internals
{
    /// <summary>
    /// A newer version found on a release channel, and where its installer is fetched from.
    /// </summary>
    internal class Update
    {
        public Update(Version version, string setupFileUrl)
        {
            Version = version;
            SetupFileUrl = setupFileUrl;
        }

        public Version Version { get; }

        public string SetupFileUrl { get; }
    }
}
