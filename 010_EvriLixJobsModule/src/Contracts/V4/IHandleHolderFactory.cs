/*
 * Creates a rented handle holder for a path. The supplied callback receives that holder.
 */
using EvriLix.Shared.Utility.Handles;
using System;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IHandleHolderFactory
{
    RentedHandleHolder CreateHandleHolder(string path, Action<RentedHandleHolder> disposeAction);
}
