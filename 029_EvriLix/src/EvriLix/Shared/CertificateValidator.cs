/*
 * Checks a certificate from MQTTnet's validation event against pinned SHA-1 hashes: first the leaf
 * itself, then the chain element whose subject equals the leaf's issuer.
 */
using System.Security.Cryptography;
using MQTTnet;

namespace EvriLix.Shared {
  internal static class CertificateValidator
  {
    private static readonly byte[][] THUMBPRINTS = new byte[0][];

    private static readonly byte[][] CA_THUMBPRINTS = new byte[0][];

    public static bool ValidateCertificate(MqttClientCertificateValidationEventArgs context)
    {
      var cert = context.Certificate;
      var leafCertHash = cert.GetCertHash(HashAlgorithmName.SHA1);

      // Check the leaf certificate against thumbprints
      // and return success if one matches
      if (THUMBPRINTS.Any(t => t.SequenceEqual(leafCertHash)))
        return true;

      // Check the certificate chain against all available CAs
      foreach (var cainChainElement in context.Chain.ChainElements)
      {
        // Subject and Issuer are compared as plain strings; any element with a matching subject
        // whose hash is in CA_THUMBPRINTS admits the certificate.
        if (cainChainElement.Certificate.Subject == cert.Issuer)
        {
          var issuerCertHash = cainChainElement.Certificate.GetCertHash(HashAlgorithmName.SHA1);
          if (CA_THUMBPRINTS.Any(t => t.SequenceEqual(issuerCertHash)))
            return true;
        }
      }

      return false;
    }
  }
}
