/*
 * Extends IFetchDataCallbackReplier with a failure reply that takes the raw native
 * CF_CALLBACK_INFO instead of the managed CallbackInfo.
 */
using Windows.Win32.Storage.CloudFilters;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums.CloudFilter;

namespace EvriLix.CloudFilter.Interfaces;

internal interface IUnsafeFetchDataCallbackReplier : IFetchDataCallbackReplier
{
    void SendFailureResultForFetchData(CfOperationStatus status, CF_CALLBACK_INFO callbackInfo, long length, long offset);
}
