/*
 * Handles a dehydrate callback given its native info and parameters.
 */
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter.Interfaces;

internal interface IDehydrateCallbackHandler
{
    void Handle(CF_CALLBACK_INFO cfCallbackInfo, CF_CALLBACK_PARAMETERS cfCallbackParameters);
}
