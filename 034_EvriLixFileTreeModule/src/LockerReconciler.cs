/*
 * For each disk path, gets a handler from the factory, runs it, and collects every file operation
 * request the handlers return. A handler that throws is reported and yields nothing, so the rest
 * of the batch still runs. One summary log lists the non-None actions by hashed path, plus a count
 * of None actions.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;

namespace EvriLix.FileTreeModule;

internal class LockerReconciler(
    IPathHashConverter pathHashConverter,
    IExceptionHandler<LockerReconciler> exceptionHandler,
    ILockerReconcilerHandlerFactory lockerReconcilerHandlerFactory,
    ILogger<LockerReconciler> logger) : ILockerReconciler
    {
        public async Task<FileOperationRequest[]> GetRequests(string[] diskItems)
        {
            var reconciliationResults = new List<FileOperationRequest>();
            var builder = new System.Text.StringBuilder("Reconciler assigned following actions to lockers:" + '\n');
            var noneCount = 0;

            foreach (string diskItem in diskItems)
            {
                var reconciliationHandler = lockerReconcilerHandlerFactory.GetFor(diskItem);
                // Handlers run one at a time in input order, so the returned requests keep that
                // order.
                var reconcileActionResult = await GetReconcileResult(diskItem, reconciliationHandler);

                // Checks the handler's declared action, not its result, so a failed handler is
                // still counted or listed.
                if (reconciliationHandler.Action == LockerReconcilerAction.None)
                {
                    noneCount++;
                }
                else
                {
                    builder.AppendLine($"{pathHashConverter.GetHashedPath(diskItem)}: {reconciliationHandler.Action.ToString()}");
                }

                // IsT0 means the handler produced a request. None results, including those from
                // exceptions, are dropped.
                if (reconcileActionResult.IsT0)
                {
                    reconciliationResults.Add(reconcileActionResult.AsT0);
                }
            }

            builder.AppendLine($"None count: {noneCount}");
            logger.LogInformation(builder.ToString());

            return reconciliationResults.ToArray();
        }

        private async Task<OneOf<FileOperationRequest, None>> GetReconcileResult(string path, ILockerReconcilerHandler handler)
        {
            try
            {
                return await handler.Reconcile(path);
            }
            catch (Exception e)
            {
                // The path is hashed before it goes into the error message, the same as in the
                // summary log.
                exceptionHandler.HandleAsError(e, $"Locker reconciliation failed for file `{pathHashConverter.GetHashedPath(path)}`", true);
                return new None();
            }
        }
    }
