using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace EvriLix.Core.Helpers
{
    /// <summary>
    /// Server certificates are checked by the system; a chain that fails only on its root is
    /// still accepted when that root is one of the certificates the program ships as resources.
    /// </summary>
    public static class CertificateHelper
    {
        private static readonly List<X509Certificate2> _certificates = new List<X509Certificate2>();

        /// <summary>
        /// Loads every embedded .cer/.crt resource of the assembly.
        /// </summary>
        public static void LoadCertificatesFromAssembly(Assembly assembly)
        {
            foreach (var name in assembly.GetManifestResourceNames()
                         .Where(n => n.EndsWith(".cer") || n.EndsWith(".crt")))
            {
                using var stream = assembly.GetManifestResourceStream(name);
                using var memory = new MemoryStream();
                stream.CopyTo(memory);
                lock (_certificates)
                {
                    _certificates.Add(X509CertificateLoader.LoadCertificate(memory.ToArray()));
                }
            }
        }

        public static bool ValidateCertificates(X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            if (sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors || chain == null || chain.ChainElements.Count == 0)
            {
                return false;
            }

            var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
            lock (_certificates)
            {
                return _certificates.Any(c => c.Thumbprint == root.Thumbprint)
                       && chain.ChainStatus.All(s => s.Status == X509ChainStatusFlags.UntrustedRoot || s.Status == X509ChainStatusFlags.NoError);
            }
        }
    }
}
