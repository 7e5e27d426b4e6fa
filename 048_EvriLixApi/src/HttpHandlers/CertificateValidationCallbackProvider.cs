/*
 * Server certificate check in the shape of an HttpClientHandler validation callback. The leaf
 * certificate's SHA-256 hash is compared against a pinned list first, and a match is accepted
 * outright. Otherwise the platform's own validation must report no errors, and the leaf's direct
 * issuer in the chain must hash to an entry in the CA list.
 */
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;

namespace EvriLix.Api.HttpHandlers
{
	internal static class CertificateValidationCallbackProvider
	{
		private static readonly byte[][] THUMBPRINTS = new byte[][]
		{
			new byte[]
			{
				0x3C, 0x51, 0xED, 0x55, 0xA3, 0xD4, 0x6B, 0x1F, 0x6F, 0xAC,
				0x46, 0x24, 0x32, 0xFA, 0x4E, 0x07, 0x3E, 0x3A, 0x3D, 0x8E,
				0xB4, 0x34, 0xDC, 0xE1, 0xE9, 0x45, 0x6B, 0xEC, 0x45, 0x4A,
				0xE3, 0xC8
			},
			new byte[]
			{
				0xD3, 0xA8, 0xF9, 0x20, 0xA9, 0x7D, 0xDC, 0xE5, 0x58, 0xEB,
				0xA6, 0xE3, 0x86, 0x63, 0x3F, 0x68, 0x27, 0xDB, 0xE1, 0xB3,
				0xBE, 0x21, 0xA0, 0x68, 0xED, 0xB8, 0xB5, 0xB0, 0xBD, 0x2C,
				0xD2, 0x29
			}
		};

		private static readonly byte[][] CA_THUMBPRINTS = new byte[][]
		{
			// AWS CA
			new byte[]
			{
				0xEE, 0x79, 0x36, 0x43, 0x19, 0x94, 0x74, 0xED, 0x60, 0xEF,
				0xDC, 0x8C, 0xCD, 0xE4, 0xD3, 0x74, 0x45, 0x92, 0x16, 0x83,
				0x59, 0x3A, 0xA7, 0x51, 0xBB, 0xF8, 0xEE, 0x49, 0x1A, 0x39,
				0x1E, 0x97
			}
		};

		public static bool CertificateValidationCallBack(
			HttpRequestMessage requestMessage,
			X509Certificate2 certificate,
			X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
		{
			if (certificate is null)
				return false;

			// Hash over the whole DER-encoded certificate, 32 bytes, the same length as each
			// stored entry.
			var leafCertHash = certificate.GetCertHash(HashAlgorithmName.SHA256);

			// A pinned leaf is accepted even when sslPolicyErrors reports a name or chain problem;
			// without a pin, any reported error rejects.
			if (THUMBPRINTS.Any(t => t.SequenceEqual(leafCertHash)))
				return true;
			else if (chain is null || sslPolicyErrors != SslPolicyErrors.None)
				return false;

			// Walk the chain for a CA certificate that matches
			foreach (var chainItem in chain.ChainElements)
			{
				// A certificate whose subject is the issuer of the leaf
				// certificate is accepted only if it is a CA we recognise.
				if (chainItem.Certificate.Subject == certificate.Issuer)
				{
					// Subjects are matched by exact string equality, so a certificate higher up
					// the chain that would match CA_THUMBPRINTS is never hashed.
					var certHash = chainItem.Certificate.GetCertHash(HashAlgorithmName.SHA256);
					if (CA_THUMBPRINTS.Any(t => t.SequenceEqual(certHash)))
						return true;
				}
			}

			// No pinned leaf matched and no recognised direct issuer was found in the chain.
			return false;
		}
	}
}
