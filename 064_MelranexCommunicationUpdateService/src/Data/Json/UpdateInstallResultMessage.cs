using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// The outcome of an install: the version, the installer's exit code and the installed executable's path, and the release's title and description.
    /// </summary>
    public class UpdateInstallResultMessage : JsonMessage
    {
        public string Version { get; set; }

        public int ExitCode { get; set; }

        public string Path { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }
}
