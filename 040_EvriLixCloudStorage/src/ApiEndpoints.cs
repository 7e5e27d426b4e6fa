/*
 * Holds relative, versioned request paths for the storage service as constants visible within the
 * assembly.
 */
namespace EvriLix.CloudStorage;

internal static class ApiEndpoints
{
    internal const string REQUEST_DOWNLOADS_URL = "v1/urls/downloads";
    internal const string PREPARE_UPLOAD = "v1/urls/uploads";
    internal const string UPLOADED_OBJECTS = "v1/uploaded-objects";
    internal const string GET_QUOTA = "v1/quotas/self";
}
