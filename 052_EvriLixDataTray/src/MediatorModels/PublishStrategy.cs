/*
 * Names two publish strategies; ParallelNoWait is 0 and ParallelWhenAll is 1.
 */
using MediatR;

using EvriLix.Core.Functional;

namespace EvriLix.Data.Tray.MediatorModels;

public enum PublishStrategy
{
    ParallelNoWait,
    ParallelWhenAll
}
