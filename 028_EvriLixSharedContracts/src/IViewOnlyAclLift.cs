/*
 * Runs asynchronous work against a list of lift targets, with plain and value-returning overloads.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IViewOnlyAclLift
{
    Task RunLiftedAsync(IReadOnlyList<ViewOnlyLiftTarget> targets, System.Func<Task> work);

    Task<T> RunLiftedAsync<T>(IReadOnlyList<ViewOnlyLiftTarget> targets, System.Func<Task<T>> work);
}
