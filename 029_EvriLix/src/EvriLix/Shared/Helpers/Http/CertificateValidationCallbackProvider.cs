/*
 * Pins the TLS server certificates of known hosts for HTTPS connections. A static table, filled
 * once in the static constructor, maps host names to accepted leaf hashes and accepted issuer
 * hashes. The callback looks up the stream's target host. A host that is not in the table gets the
 * platform's ordinary verdict. A listed host is accepted when the leaf certificate's SHA-256 hash
 * matches a pinned one, or when the chain has no policy errors and the leaf's direct issuer in
 * that chain matches a pinned authority hash. SocketsHttpHandlerProvider plugs this callback into
 * outgoing HTTP connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace EvriLix.Shared.Helpers.Http;

internal static class CertificateValidationCallbackProvider
{
    /// <summary>
    /// Uses the default ordinal, case-sensitive string comparer, so a lookup by
    /// SslStream.TargetHostName only finds a host spelled with the same casing as the one added
    /// here.
    /// </summary>
    private static Dictionary<string /*host*/, CertificateThumbprints> _hostsToThumbprintsMap = [];

    static CertificateValidationCallbackProvider()
    {
        // One set of hashes is shared by the API host and the six other backend hosts added below.
        var backendCertificateThumbprints = new CertificateThumbprints
        {
            Thumbprints =
            [
                [0x85, 0xF1, 0x0C, 0xED, 0x7A, 0xAF, 0x65, 0x9F, 0x0A, 0x23, 0x06, 0x82, 0x0C, 0x52, 0xA5, 0xBE, 0xC9, 0x22, 0x9C, 0x11, 0x07, 0x59, 0xF2, 0xE7, 0x66, 0xB2, 0xB0, 0x85, 0x57, 0x39, 0x6D, 0xAF],
            ],
            CertificationAuthorityThumbprints =
            [
                [0x7C, 0x4E, 0x90, 0x20, 0x7B, 0x2B, 0x7C, 0xAE, 0xC0, 0x80, 0x42, 0x6C, 0xC4, 0x69, 0x90, 0x8C, 0xB2, 0x7B, 0x92, 0x5E, 0xE3, 0xB1, 0xC9, 0x99, 0xC2, 0x2B, 0x85, 0x68, 0x81, 0x2F, 0xDA, 0x8C],
            ]
        };

        // Dictionary.Add throws on a duplicate key, so listing a host twice would make the static
        // constructor fail and the type unusable.
        _hostsToThumbprintsMap.Add(new Uri(ApiHostHelper.GetApiUrl()).Host, backendCertificateThumbprints);
        _hostsToThumbprintsMap.Add("crypto-identity.vault-service.example", backendCertificateThumbprints);
        _hostsToThumbprintsMap.Add("event-controller.vault-service.example", backendCertificateThumbprints);
        _hostsToThumbprintsMap.Add("journal.vault-service.example", backendCertificateThumbprints);
        _hostsToThumbprintsMap.Add("platform-analytics.vault-service.example", backendCertificateThumbprints);
        _hostsToThumbprintsMap.Add("public-share.vault-service.example", backendCertificateThumbprints);
        _hostsToThumbprintsMap.Add("r10migration.vault-service.example", backendCertificateThumbprints);

        _hostsToThumbprintsMap.Add(
            new Uri(ApiHostHelper.GetCloudStorageUrl()).Host,
            new CertificateThumbprints
            {
                Thumbprints =
                [
                    [0x22, 0x20, 0xFC, 0x8D, 0xAC, 0xF6, 0x41, 0x1E, 0x24, 0x71, 0x94, 0x2D, 0x60, 0xAA, 0xD9, 0x42, 0xD3, 0x32, 0x71, 0x05, 0x89, 0xB0, 0x68, 0x1C, 0x78, 0x31, 0xA3, 0x05, 0xD2, 0x39, 0x86, 0x28],
                    [0x49, 0x1E, 0x13, 0xEB, 0xEA, 0x7D, 0xE6, 0x2F, 0x86, 0x2E, 0x6E, 0xF2, 0x1F, 0xDD, 0x27, 0x30, 0x86, 0x90, 0xFB, 0xF6, 0xB4, 0xAD, 0xDB, 0x70, 0x5E, 0xFF, 0xE8, 0x23, 0xD2, 0x5C, 0x27, 0x00],
                ],
                CertificationAuthorityThumbprints =
                [
                    [0xB0, 0xF3, 0x30, 0xA3, 0x1A, 0x0C, 0x50, 0x98, 0x7E, 0x1C, 0x3A, 0x7B, 0xB0, 0x2C, 0x2D, 0xDA, 0x68, 0x29, 0x91, 0xD3, 0x16, 0x5B, 0x51, 0x7B, 0xD4, 0x4F, 0xBA, 0x4A, 0x60, 0x20, 0xBD, 0x94],
                ]
            });

        // This entry has no authority hashes, so this host passes only on an exact leaf-hash
        // match.
        _hostsToThumbprintsMap.Add(
            new Uri("https://downloads.cdn-service.example/").Host,
            new CertificateThumbprints
            {
                Thumbprints =
                [
                    [0x6B, 0xBF, 0xEC, 0x16, 0xB3, 0xDF, 0x40, 0xBA, 0x06, 0x3A, 0x58, 0x48, 0xCD, 0x8D, 0x7C, 0x7E, 0x7C, 0x64, 0xA5, 0x76, 0x39, 0x2B, 0x67, 0x19, 0x03, 0xA6, 0xC7, 0x84, 0xD9, 0xA6, 0xF5, 0x63],
                    [0xC3, 0xFB, 0x3E, 0x59, 0x7F, 0x7A, 0x92, 0xEE, 0x8E, 0x0E, 0x39, 0x80, 0x48, 0xD8, 0x90, 0xA7, 0x37, 0xA3, 0x1E, 0xF1, 0xA3, 0xCE, 0x7E, 0x01, 0x40, 0x6B, 0xEF, 0xD6, 0x39, 0x04, 0x89, 0x80],
                ],
                CertificationAuthorityThumbprints = [],
            });
    }

    public static bool CertificateValidationCallBack(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
    {
        if (certificate is null)
        {
            return false;
        }

        // The target host name is read from the SslStream that raised the callback, and any other
        // sender is rejected.
        if (sender is not SslStream sslStream)
        {
            return false;
        }

        if (!_hostsToThumbprintsMap.TryGetValue(sslStream.TargetHostName, out CertificateThumbprints? hostCertificateThumbprints))
        {
            // Hosts without pins get standard validation: they are accepted only when the platform
            // reported no policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        // The leaf match is checked before sslPolicyErrors, so a pinned leaf passes even when the
        // platform reported chain or name errors.
        var leafCertHash = certificate.GetCertHash(HashAlgorithmName.SHA256);
        if (hostCertificateThumbprints.Thumbprints.Any(t => t.SequenceEqual(leafCertHash)))
        {
            return true;
        }

        // Issuer pinning needs a chain with no reported errors; a missing chain or any policy
        // error rejects the certificate here.
        if (chain is null || sslPolicyErrors != SslPolicyErrors.None)
        {
            return false;
        }

        foreach (X509ChainElement? chainCertificateElement in chain.ChainElements)
        {
            // Only the element whose subject equals the leaf's issuer name is checked. A pinned
            // certificate higher up the chain does not count unless it issued the leaf directly.
            if (chainCertificateElement.Certificate.Subject != certificate.Issuer)
            {
                continue;
            }

            var issuerCertHash = chainCertificateElement.Certificate.GetCertHash(HashAlgorithmName.SHA256);
            if (hostCertificateThumbprints.CertificationAuthorityThumbprints.Any(t => t.SequenceEqual(issuerCertHash)))
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Each entry is a SHA-256 certificate hash compared byte by byte with SequenceEqual; an empty list
/// means nothing in that category matches.
/// </summary>
internal class CertificateThumbprints
{
    internal required byte[][] Thumbprints { get; init; }
    internal required byte[][] CertificationAuthorityThumbprints { get; init; }
}
