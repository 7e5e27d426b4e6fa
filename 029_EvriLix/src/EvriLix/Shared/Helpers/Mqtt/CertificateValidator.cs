/*
 * Validates an MQTT broker certificate against pinned SHA-1 hashes. A leaf whose hash is in
 * THUMBPRINTS is accepted at once. Otherwise the connection may have no policy error other than
 * chain errors and no chain status other than an untrusted root. The leaf's direct issuer in the
 * chain must then hash to an entry in CA_THUMBPRINTS.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MQTTnet;
using MQTTnet.Implementations;

namespace EvriLix.Shared.Helpers.Mqtt;

internal static class CertificateValidator
{
    private static readonly byte[][] THUMBPRINTS = [];
    private static readonly byte[][] CA_THUMBPRINTS = [];

    public static bool ValidateCertificate(MqttClientCertificateValidationEventArgs context)
    {
        X509Certificate cert = context.Certificate;
        X509Chain chain = context.Chain;
        // SHA-1 gives 20-byte hashes, so entries in both arrays must be SHA-1 digests, unlike the
        // SHA-256 pins used for HTTPS.
        byte[] leafCertHash = cert.GetCertHash(HashAlgorithmName.SHA1);

        if (THUMBPRINTS.Any(t => t.SequenceEqual(leafCertHash)))
        {
            return true;
        }

        // Only an untrusted root is tolerated, as the pinned CA stands in for system trust.
        if ((context.SslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None
            || chain.ChainStatus.Any(s => s.Status != X509ChainStatusFlags.NoError && s.Status != X509ChainStatusFlags.UntrustedRoot))
        {
            return false;
        }

        foreach (X509ChainElement element in chain.ChainElements)
        {
            if (element.Certificate.Subject != cert.Issuer)
            {
                continue;
            }

            byte[] issuerCertHash = element.Certificate.GetCertHash(HashAlgorithmName.SHA1);
            if (CA_THUMBPRINTS.Any(t => t.SequenceEqual(issuerCertHash)))
            {
                return true;
            }
        }

        return false;
    }
}
