/*
 * Instance wrapper over the static TaskRunner for starting fire-and-forget background work, so
 * callers can take it as an ITaskManager dependency. Each generic overload captures its arguments
 * in a parameterless closure and hands it to the Func<Task> or Action overload, which forward to
 * TaskRunner. The closure's return type picks the overload, so task delegates are awaited and
 * logged as tasks, and action delegates as actions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Core.Functional
{
	[AppScope(Scope.InstancePerDependency, true)]
	public class TaskManager : ITaskManager
	{
		public void RunInBackground(Action action, CancellationToken token = default)
		{
			// The token goes to Task.Run inside TaskRunner; the delegate itself never sees it.
			TaskRunner.Run(action, token);
		}

		public void RunInBackground(Func<Task> task, CancellationToken token = default)
		{
			TaskRunner.Run(task, token);
		}

		public void RunInBackground<T>(Func<T, Task> task, T param, CancellationToken token = default)
		{
			// Arguments are captured at call time. A null task passes TaskRunner's null check
			// because the wrapper closure is not null, so the call fails inside the background run
			// and is logged instead of being skipped.
			RunInBackground(() => task(param), token);
		}

		public void RunInBackground<T1, T2>(Func<T1, T2, Task> task, T1 param1, T2 param2, CancellationToken token = default)
		{
			RunInBackground(() => task(param1, param2), token);
		}

		public void RunInBackground<T1, T2, T3>(Func<T1, T2, T3, Task> task, T1 param1, T2 param2, T3 param3, CancellationToken token = default)
		{
			RunInBackground(() => task(param1, param2, param3), token);
		}

		public void RunInBackground<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> task, T1 param1, T2 param2, T3 param3, T4 param4, CancellationToken token = default)
		{
			RunInBackground(() => task(param1, param2, param3, param4), token);
		}

		public void RunInBackground<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, Task> task, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, CancellationToken token = default)
		{
			RunInBackground(() => task(param1, param2, param3, param4, param5), token);
		}

		public void RunInBackground<T>(Action<T> action, T param, CancellationToken token = default)
		{
			// The action overloads handle null the same way as the task overloads above.
			RunInBackground(() => action(param), token);
		}

		public void RunInBackground<T1, T2>(Action<T1, T2> action, T1 param1, T2 param2, CancellationToken token = default)
		{
			RunInBackground(() => action(param1, param2), token);
		}

		public void RunInBackground<T1, T2, T3>(Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3, CancellationToken token = default)
		{
			RunInBackground(() => action(param1, param2, param3), token);
		}

		public void RunInBackground<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 param1, T2 param2, T3 param3, T4 param4, CancellationToken token = default)
		{
			RunInBackground(() => action(param1, param2, param3, param4), token);
		}

		public void RunInBackground<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> action, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, CancellationToken token = default)
		{
			RunInBackground(() => action(param1, param2, param3, param4, param5), token);
		}
	}
}
