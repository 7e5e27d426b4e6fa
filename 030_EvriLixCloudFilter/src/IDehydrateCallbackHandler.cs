/*
 * Receives the native info and parameters of a dehydrate callback.
 */
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter;

internal interface IDehydrateCallbackHandler
{
    unsafe void Handle(CF_CALLBACK_INFO cfCallbackInfo, CF_CALLBACK_PARAMETERS cfCallbackParameters);
}
