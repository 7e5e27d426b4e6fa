/*
 * Adds to IFetchDataCallbackReplier a failure reply that takes the native callback info, the range
 * length and the offset.
 */
using Windows.Win32.Storage.CloudFilters;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;
internal interface IUnsafeFetchDataCallbackReplier : IFetchDataCallbackReplier
{
    unsafe void SendFailureResultForFetchData(CfOperationStatus status, CF_CALLBACK_INFO callbackInfo, long length, long offset);
}
