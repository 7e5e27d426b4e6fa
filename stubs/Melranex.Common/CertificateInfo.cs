// Stand-in for the maker's shared library Melranex.Common (not served): the description of the
// certificate that a signed file must carry.
namespace Melranex.Common.Validation.FileSigning
{
    public class CertificateInfo
    {
        public CertificateInfo(string thumbprint, string subjectName, string subjectOid)
        {
            Thumbprint = thumbprint;
            SubjectName = subjectName;
            SubjectOid = subjectOid;
        }

        public string Thumbprint { get; }

        public string SubjectName { get; }

        /// <summary>
        /// OID of the subject attribute that holds SubjectName.
        /// </summary>
        public string SubjectOid { get; }
    }
}
