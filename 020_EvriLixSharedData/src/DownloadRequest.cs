/*
 * Input for fetching a file's content: the target path, the file identity and the fetch callback
 * data. The protected copy constructor copies each field for with-expressions.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record DownloadRequest
{
    public required string FullPath;
    public required FileIdentityV4 Identity;
    public required CallbackData<FetchDataCallbackParameters> CallbackData;

    [SetsRequiredMembers]
    protected DownloadRequest(DownloadRequest original)
    {
        FullPath = original.FullPath;
        Identity = original.Identity;
        CallbackData = original.CallbackData;
    }
    
    public DownloadRequest()
    {
    }
}
