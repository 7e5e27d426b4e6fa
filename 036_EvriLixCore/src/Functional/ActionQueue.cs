/*
 * Runs queued asynchronous work items strictly one after another, each with its own parameter.
 * Enqueue only stores delegate-and-argument pairs, and nothing runs until RunAsync is called,
 * directly or through RunInBackground. RunAsync then drains the queue in order under a one-slot
 * semaphore. Items enqueued during a drain are picked up by the same loop, and a failing item is
 * skipped.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;

namespace EvriLix.Core.Functional
{
	public class ActionQueue<T>
	{
		private readonly ConcurrentQueue<ActionQueueItem> _actionQueue;
		private readonly SemaphoreSlim _actionsQueueSemaphore;
		private readonly TimeSpan _taskTimeout;

		public ActionQueue(TimeSpan taskTimeout)
		{
			_taskTimeout = taskTimeout;
			_actionQueue = new ConcurrentQueue<ActionQueueItem>();
			_actionsQueueSemaphore = new SemaphoreSlim(1, 1);
		}

		public void Enqueue(Func<T, Task> task, T param)
		{
			_actionQueue.Enqueue(ActionQueueItem.Make(task, param));
		}

		public void RunInBackground()
		{
			TaskRunner.Run(RunAsync);
		}

		public void Clear()
		{
			_actionQueue.Clear();
		}

		public async Task RunAsync()
		{
			// If there is no semaphore available, return without taking one
			//  to prevent locking up execution of background tasks.
			if (_actionsQueueSemaphore.CurrentCount == 0)
			{
				// Returning here is enough because the loop already running keeps dequeuing until
				// the queue is empty.
				return;
			}

			await _actionsQueueSemaphore.WaitAsync();

			try
			{
				while (_actionQueue.TryDequeue(out ActionQueueItem actionQueueItem))
				{
					using var cts = new CancellationTokenSource(_taskTimeout);
					try
					{
						// Task.Run unwraps the returned task, so the await waits for the item's
						// asynchronous work to finish before the next item starts.
						await Task.Run(actionQueueItem.Execute, cts.Token);
					}
					catch (System.Exception)
					{
						// Ignore a failed item and continue with the next one.
					}
				}
			}
			catch (System.Exception)
			{
				// Ignore
			}
			finally
			{
				_ = _actionsQueueSemaphore.Release();
			}
		}

		private sealed class ActionQueueItem
		{
			private readonly Func<T, Task> _item;
			private readonly T _param;

			private ActionQueueItem(Func<T, Task> task, T param)
			{
				_item = task;
				_param = param;
			}

			public static ActionQueueItem Make(Func<T, Task> task, T param) => new ActionQueueItem(task, param);

			public Task Execute()
			{
				return _item.Invoke(_param);
			}
		}
	}
}
