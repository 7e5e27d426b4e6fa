/*
 * Mirrors a value held by the owner process. Changes starts with default(T), and the constructor
 * schedules a blocking fetch of the owner's value on the consumer's own scheduler thread, then
 * publishes it. SetValue leaves the local value alone and only sends a timestamped value to the
 * owner. Changes updates only when the owner pushes a value back through
 * GrpcServer.PropagateValue.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Logging.Interfaces;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace EvriLix.Core.SynchronizedValue
{
	internal sealed class SynchronizedValueConsumer<T> : ISynchronizedValue<T>
	{
		private readonly BehaviorSubject<T> _changes = new BehaviorSubject<T>(default);
		private readonly ISynchronizedValueOwner<T> _ownerGrpcClient;
		private readonly IMelranexLogger _logger;
		private readonly IScheduler _scheduler;
		
		public IObservable<T> Changes => _changes.AsObservable();
		
		private static string _threadName => "SynchronizedValue consumer " + typeof(T).Name;

		public SynchronizedValueConsumer(ISynchronizedValueOwner<T> ownerGrpcClient, IMelranexLogger logger, Func<string, IScheduler> schedulerFactory)
        {
			_ownerGrpcClient = ownerGrpcClient;
			_logger = logger;
			_scheduler = schedulerFactory(_threadName);
			// Until this scheduled load runs, subscribers to Changes see default(T).
			ScheduleLoadLastValue();
        }

		private void ScheduleLoadLastValue() => _scheduler.Schedule(LoadLastValue);
		private void LoadLastValue()
		{
			var value = GetValue().GetAwaiter().GetResult();
			_changes.OnNext(value);
		}

		private Task PropagateValue(T newValue)
		{
			_changes.OnNext(newValue);
			return Task.CompletedTask;
		}

		private void SetValueImpl(T newValue)
		{
			try
			{
				// The timestamp is taken when the scheduled call runs, not when SetValue was
				// called, and the owner drops values older than its current one. Failures are
				// logged and not rethrown.
				_ownerGrpcClient.SetValue(Timestamped.Create(newValue, DateTimeOffset.UtcNow))
					.Wait();
			}
			catch (System.Exception ex)
			{
				_logger.Error(_threadName + " failed to set value", ex);
			}
		}

		public void SetValue(T newValue)
			=> _scheduler.Schedule(() => SetValueImpl(newValue));

		public async Task<T> GetValue()
		{
			try
			{	
				return await _ownerGrpcClient.GetValue();
			}
			catch (System.Exception)
			{
				_logger.Error(_threadName + " failed to get value", null);
				throw;
			}
		}

		public class GrpcServer : ISynchronizedValueConsumer<T>, IGrpcService<ISynchronizedValueConsumer<T>>, IGrpcServiceBuilder
		{
			private readonly SynchronizedValueConsumer<T> _valueConsumer;

			public GrpcServer(SynchronizedValueConsumer<T> valueConsumer)
				=> _valueConsumer = valueConsumer;

			public Task PropagateValue(T newValue)
				=> _valueConsumer.PropagateValue(newValue);
		}
	}
}
