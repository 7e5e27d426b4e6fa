/*
 * Handler tagged by ReconcilerAction that reconciles a path with a ReconciliationState into a
 * ReconcilerHandlerResult.
 */
using System.Threading.Tasks;
using EvriLix.FileTreeModule.Models;

namespace EvriLix.FileTreeModule.Contracts;

internal interface IReconcilerHandler
{
    ReconcilerAction Action { get; }

    Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState state);
}
