/*
 * Replies to fetch-data callbacks identified by CallbackInfo in one of three ways: data from a
 * buffer at a file offset, a failure status for a range, or byte progress.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IFetchDataCallbackReplier
{
    void FetchData(byte[] buffer, int length, long fileOffset, CallbackInfo callbackInfo);

    void SendFailureResultForFetchData(CfOperationStatus status, CallbackInfo callbackInfo, long length, long offset);

    void FetchDataReportProgress(long currentBytes, long totalBytes, CallbackInfo callbackInfo);
}
