/*
 * Builds a StartableOperation from any OperationInput subtype, generic over the input type.
 */
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Models;

namespace EvriLix.SyncEngine.Contracts;

internal interface IOperationFactory
{
    StartableOperation CreateOperation<TInput>(TInput input)
        where TInput : OperationInput;
}
