using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using GrpcDotNetNamedPipes;
using Melranex.Communication.Ipc.Core.Utils;

namespace Melranex.Communication.Ipc.Internal
{
    /// <summary>
    /// A secure version of the <see cref="NamedPipeServer"/> that enforces security policies on the pipe.
    /// </summary>
    internal class SecureNamedPipeServer : NamedPipeServer
    {
        /// <summary>
        /// An event that is triggered when a new client connects to the named pipe server.
        /// This event can be used to handle client connections and perform custom actions before the client is fully connected.
        /// </summary>
        public event EventHandler<SecureNamedPipeServerClientConnectedArgs> ClientConnected;


        /// <summary>
        /// Initializes a new instance of the <see cref="SecureNamedPipeServer"/> class.
        /// </summary>
        /// <param name="pipeName">The name of the secure named pipe server.</param>
        public SecureNamedPipeServer(string pipeName)
            : this(pipeName, CreateDefaultPipeOptions())
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SecureNamedPipeServer"/> class.
        /// </summary>
        /// <param name="pipeName">The name of the secure named pipe server.</param>
        /// <param name="options">Options for configuring a secure named pipe server.</param>
        /// <exception cref="ArgumentNullException">Thrown when pipeName or options is null.</exception>
        public SecureNamedPipeServer(string pipeName, NamedPipeServerOptions options)
            : base(pipeName, options)
        {
        }
        
        /// <summary>
        /// Creates the default <see cref="NamedPipeServerOptions"/> with network service denied, authenticated user allowed
        /// and full control for the owner of the current identity.
        /// </summary>
        /// <returns>A new instance of <see cref="NamedPipeServerOptions"/>.</returns>
        private static NamedPipeServerOptions CreateDefaultPipeOptions()
        {
            var options = new NamedPipeServerOptions
            {
                PipeSecurity = new PipeSecurity(),
            };

            // Windows evaluates explicit Deny entries before Allow entries, so Network Service
            // stays refused even though it also counts as an authenticated user below.
            var denyNetworkService = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, domainSid: null);
            options.PipeSecurity.AddAccessRule(new PipeAccessRule(denyNetworkService, PipeAccessRights.FullControl, AccessControlType.Deny));

            var allowNamedAccounts = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, domainSid: null);
            // Signed-in users get ReadWrite only, so they can talk over the pipe but cannot change
            // its security.
            options.PipeSecurity.AddAccessRule(new PipeAccessRule(allowNamedAccounts, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            
            var current = WindowsIdentity.GetCurrent();
            // Without an owner SID, the authenticated-user rule is the only allow entry on the
            // pipe.
            if (current.Owner != null)
            {
                options.PipeSecurity.AddAccessRule(new PipeAccessRule(current.Owner, PipeAccessRights.FullControl, AccessControlType.Allow));
            }

            return options;
        }
        
        /// <inheritdoc />
        protected override async Task HandleConnection(NamedPipeServerStream pipeStream)
        {
            // A refused client is never passed to the base handler, so it is not served.
            if (!VerifyConnectingClient(pipeStream))
            {
                return;
            }

            await base.HandleConnection(pipeStream);
        }
        
        private bool VerifyConnectingClient(NamedPipeServerStream pipeStream)
        {
            try
            {
                var processId = PipeTools.GetNamedPipeClientProcessId(pipeStream);
                // An id of 0 means the client process could not be identified, so it is refused.
                if (processId == 0)
                {
                    return false;
                }

                var process = Process.GetProcessById(processId);
                // ProcessName has no path; it is kept only if both path lookups below fail.
                var processName = process.ProcessName;
                
                try
                {
                    if(process.MainModule != null)
                    {
                        processName = process.MainModule.FileName;
                    }
                }
                catch (Exception)
                {
                    // Access denied to get the main module, this process is probably running with higher privilege
                }

                // A successful Win32 lookup replaces the MainModule path.
                try
                {
                    // Prefer the full image path from Win32 when available.
                    processName = PipeTools.QueryFullProcessImageName(processId);
                }
                catch (Exception)
                {
                    // Ignore any errors and use the fallback values
                }


                var args = new SecureNamedPipeServerClientConnectedArgs(processId, processName);
                ClientConnected?.Invoke(this, args);

                // Handlers decide through AllowConnection, and its value after they all run is the
                // verdict.
                return args.AllowConnection;

            }
            catch (Exception)
            {
                // Any failure, such as the client exiting before GetProcessById or a handler
                // throwing, refuses the connection.
                return false;
            }
        }
        
    }
}
