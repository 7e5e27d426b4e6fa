/*
 * Checks that the file at the given path is signed with one fixed certificate description and
 * returns the validation helper's verdict.
 */
namespace EvriLix.SysTray.Utils
{
    using Melranex.Common.Validation.FileSigning;
    using EvriLix.Core.Helpers;

    internal static class AssemblySignatureValidator
    {
        public static bool VerifySignature(string path)
        {
            var certificate = new CertificateInfo("6c8460c71705a019f5f78af957a57e55d564fb3a", "example publisher ltd.", "2.5.4.15");

            return FileSignatureValidationHelper.IsValid(path, certificate);
        }
    }
}
