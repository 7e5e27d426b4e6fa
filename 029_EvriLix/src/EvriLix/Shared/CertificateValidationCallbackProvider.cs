/*
 * Pins TLS certificates per host for outgoing HTTP connections. The static constructor fills a map
 * from host name to allowed SHA-256 leaf and CA hashes, and CertificateValidationCallBack, which
 * SocketsHttpHandlerProvider installs on its handler, looks up the stream's target host in that
 * map. Hosts missing from the map get the platform's ordinary verdict. Pinned hosts pass on a
 * matching leaf hash, or else on an error-free chain whose issuer element matches a pinned CA
 * hash. The map is written only in the static constructor.
 */
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace EvriLix.Shared;

internal static class CertificateValidationCallbackProvider
{
    /// <summary>
    /// Keys use the default ordinal, case-sensitive comparer, so TargetHostName must match a key
    /// exactly.
    /// </summary>
    private static Dictionary<string, CertificateThumbprints> _hostsToThumbprintsMap;

    static CertificateValidationCallbackProvider()
    {
        _hostsToThumbprintsMap = new Dictionary<string, CertificateThumbprints>();

        // One set is shared by all the API-side hosts below; a certificate passes if its hash
        // equals any entry of the relevant list.
        var defaultHostThumbprints = new CertificateThumbprints
        {
            Thumbprints = new[]
            {
                new byte[] { 0x85, 0xF1, 0x0C, 0xED, 0x7A, 0xAF, 0x65, 0x9F, 0x0A, 0x23, 0x06, 0x82, 0x0C, 0x52, 0xA5, 0xBE, 0xC9, 0x22, 0x9C, 0x11, 0x07, 0x59, 0xF2, 0xE7, 0x66, 0xB2, 0xB0, 0x85, 0x57, 0x39, 0x6D, 0xAF },
                new byte[] { 0xFF, 0x12, 0xB9, 0x8F, 0xCD, 0x18, 0xFD, 0x00, 0x68, 0x63, 0x64, 0xDE, 0x48, 0x27, 0xE2, 0x88, 0x41, 0x89, 0x47, 0x2F, 0xF9, 0xA9, 0x79, 0x17, 0xB0, 0x9C, 0x53, 0xEC, 0x5D, 0xBD, 0xB0, 0xEC }
            },
            CertificationAuthorityThumbprints = new[]
            {
                new byte[] { 0x7C, 0x4E, 0x90, 0x20, 0x7B, 0x2B, 0x7C, 0xAE, 0xC0, 0x80, 0x42, 0x6C, 0xC4, 0x69, 0x90, 0x8C, 0xB2, 0x7B, 0x92, 0x5E, 0xE3, 0xB1, 0xC9, 0x99, 0xC2, 0x2B, 0x85, 0x68, 0x81, 0x2F, 0xDA, 0x8C }
            }
        };

        // Dictionary.Add throws on a repeated key, so each host may be listed only once.
        _hostsToThumbprintsMap.Add(new Uri("https://api.vault.example/").Host, defaultHostThumbprints);
        _hostsToThumbprintsMap.Add("crypto-identity.vault.example", defaultHostThumbprints);
        _hostsToThumbprintsMap.Add("event-controller.vault.example", defaultHostThumbprints);
        _hostsToThumbprintsMap.Add("journal.vault.example", defaultHostThumbprints);
        _hostsToThumbprintsMap.Add("platform-analytics.vault.example", defaultHostThumbprints);
        _hostsToThumbprintsMap.Add("public-share.vault.example", defaultHostThumbprints);
        _hostsToThumbprintsMap.Add("r10migration.vault.example", defaultHostThumbprints);
        _hostsToThumbprintsMap.Add(new Uri("https://content-storage.vault.example/").Host, defaultHostThumbprints);

        // With an empty CA list, only the leaf hash check can admit this host.
        var downloadHostThumbprints = new CertificateThumbprints
        {
            Thumbprints = new[]
            {
                new byte[] { 0x4D, 0xC0, 0x05, 0xF7, 0x2C, 0x6D, 0x1F, 0xF3, 0x4E, 0x95, 0x14, 0x6E, 0x9E, 0xDC, 0xA9, 0x35, 0xE1, 0x30, 0x56, 0x59, 0x55, 0xBF, 0x31, 0x0F, 0x5D, 0x99, 0x73, 0x13, 0x18, 0x8B, 0x7E, 0xD8 }
            },
            CertificationAuthorityThumbprints = Array.Empty<byte[]>()
        };

        _hostsToThumbprintsMap.Add(new Uri("https://downloads.vaultcdn.example/").Host, downloadHostThumbprints);
    }

    public static bool CertificateValidationCallBack(
        object? sender,
        X509Certificate? certificate,
        X509Chain? chain,
        SslPolicyErrors sslPolicyErrors)
    {
        if (certificate is null)
        {
            return false;
        }

        // TargetHostName is only available from an SslStream, so any other sender is rejected.
        if (sender is not SslStream sslStream)
        {
            return false;
        }

        if (!_hostsToThumbprintsMap.TryGetValue(sslStream.TargetHostName, out var thumbprints))
        {
            // Unpinned hosts rely purely on standard chain and name validation.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        // The leaf certificate thumbprint check should be enough as we pin individual certificates to specific hosts.
        var leafCertHash = certificate.GetCertHash(HashAlgorithmName.SHA256);
        // Hashes are compared as raw 32-byte values; a match succeeds whatever sslPolicyErrors
        // reports.
        if (thumbprints.Thumbprints.Any(t => t.AsSpan().SequenceEqual(leafCertHash)))
        {
            return true;
        }

        // Check the certificate chain against all available CAs. The chain has to be complete and valid,
        // since the code below only does a manual issuer check.
        if (chain is null || sslPolicyErrors != SslPolicyErrors.None)
        {
            return false;
        }

        // The issuer is found by comparing each element's Subject string with the leaf's Issuer;
        // every element with that subject is hashed and tried against the pinned CA list.
        foreach (var cainChainElement in chain.ChainElements)
        {
            if (cainChainElement.Certificate.Subject == certificate.Issuer)
            {
                var issuerCertHash = cainChainElement.Certificate.GetCertHash(HashAlgorithmName.SHA256);
                if (thumbprints.CertificationAuthorityThumbprints.Any(t => t.AsSpan().SequenceEqual(issuerCertHash)))
                {
                    return true;
                }
            }
        }

        return false;
    }
}

/// <summary>
/// Holds raw SHA-256 hashes; both lists must be set at construction and either may be empty.
/// </summary>
internal class CertificateThumbprints
{
    internal required byte[][] Thumbprints { get; init; }
    internal required byte[][] CertificationAuthorityThumbprints { get; init; }
}
