/*
 * Receives the native info and parameters of a cancel-fetch-data callback.
 */
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter;

internal interface ICancelFetchDataCallbackHandler
{
    unsafe void Handle(CF_CALLBACK_INFO cfCallbackInfo, CF_CALLBACK_PARAMETERS cfCallbackParameters);
}
