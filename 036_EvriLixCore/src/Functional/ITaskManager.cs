using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Core.Functional
{
	/// <summary>
	/// Runs work in the background, apart from the caller; a failure is logged, never thrown to the caller.
	/// </summary>
	public interface ITaskManager
	{
		void RunInBackground(Action action, CancellationToken token = default);
		void RunInBackground(Func<Task> task, CancellationToken token = default);
		void RunInBackground<T>(Func<T, Task> task, T param, CancellationToken token = default);
		void RunInBackground<T1, T2>(Func<T1, T2, Task> task, T1 param1, T2 param2, CancellationToken token = default);
		void RunInBackground<T1, T2, T3>(Func<T1, T2, T3, Task> task, T1 param1, T2 param2, T3 param3, CancellationToken token = default);
		void RunInBackground<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> task, T1 param1, T2 param2, T3 param3, T4 param4, CancellationToken token = default);
		void RunInBackground<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, Task> task, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, CancellationToken token = default);
		void RunInBackground<T>(Action<T> action, T param, CancellationToken token = default);
		void RunInBackground<T1, T2>(Action<T1, T2> action, T1 param1, T2 param2, CancellationToken token = default);
		void RunInBackground<T1, T2, T3>(Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3, CancellationToken token = default);
		void RunInBackground<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 param1, T2 param2, T3 param3, T4 param4, CancellationToken token = default);
		void RunInBackground<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> action, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, CancellationToken token = default);
	}
}
