/*
 * Holds relative, version-prefixed request paths for the storage service's download, upload,
 * object and quota calls.
 */
namespace EvriLix.CloudStorage.Constants;

internal static class ApiEndpoints
{
    internal const string REQUEST_DOWNLOADS_URL = "v1/urls/downloads";
    internal const string PREPARE_UPLOAD = "v1/urls/uploads";
    internal const string UPLOADED_OBJECTS = "v1/uploaded-objects";
    internal const string GET_QUOTA = "v1/quotas/self";
}
