/*
 * Handles a fetch-data callback; the cancellation token defaults to none, so callers may omit it.
 */
using System.Threading;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter.Interfaces;

internal interface IFetchDataCallbackHandler
{
    void Handle(CF_CALLBACK_INFO cfCallbackInfo, CF_CALLBACK_PARAMETERS cfCallbackParameters, CancellationToken cancellationToken = default);
}
