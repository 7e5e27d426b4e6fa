/*
 * Declares the replies to a fetch-data callback. A reply can send a buffer at a file offset,
 * report byte progress against a total, or fail a length and offset range with a
 * CfOperationStatus.
 */
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.CloudFilter;

public interface IFetchDataCallbackReplier
{
    void FetchData(byte[] buffer, int length, long fileOffset, CallbackInfo callbackInfo);

    void SendFailureResultForFetchData(CfOperationStatus status, CallbackInfo callbackInfo, long length, long offset);

    void FetchDataReportProgress(long currentBytes, long totalBytes, CallbackInfo callbackInfo);
}
