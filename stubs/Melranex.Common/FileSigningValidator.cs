// Stand-in for the maker's shared library (not served): the injectable form of the file signature
// check, handing on to FileSignatureValidationHelper (a file is valid only when Windows trusts its
// signature by the given certificate).
namespace Melranex.Common.Validation.FileSigning
{
    public interface IFileSigningValidator
    {
        bool IsValid(string path, CertificateInfo certificateInfo);
    }

    public class FileSigningValidator : IFileSigningValidator
    {
        public bool IsValid(string path, CertificateInfo certificateInfo)
        {
            return FileSignatureValidationHelper.IsValid(path, certificateInfo);
        }
    }
}
