/*
 * Exposes one shared, read-only CertificateInfo instance built from three fixed strings.
 */
using Melranex.Common.Validation.FileSigning;

namespace EvriLix.Shared;

public static class CertificateConstants
{
    public static readonly CertificateInfo CURRENT_CERT = new CertificateInfo(
        "6c8460c71705a019f5f78af957a57e55d564fb3a",
        "example vendor ltd.",
        "2.5.4.15"
    );
}
