/*
 * Receives a fetch-data callback's native info and parameters, plus an optional cancellation
 * token.
 */
using System.Threading;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter;

internal interface IFetchDataCallbackHandler
{
    unsafe void Handle(CF_CALLBACK_INFO cfCallbackInfo, CF_CALLBACK_PARAMETERS cfCallbackParameters, CancellationToken cancellationToken = default);
}
