/*
 * Holds the authoritative copy of a value and pushes accepted changes to the consumer process.
 * Local SetValue and remote GrpcServer.SetValue both queue a timestamped value on the owner's
 * scheduler thread. There, SetValueTimestamped keeps the value only if it is not older than the
 * stored one and differs from it. It then publishes the value to Changes and forwards it to the
 * consumer, while GetValue returns the stored value directly.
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
	internal sealed class SynchronizedValueOwner<T> : ISynchronizedValue<T>
	{
		/// <summary>
		/// Starts as a default Timestamped, whose timestamp is the minimum DateTimeOffset, so the
		/// first real value always passes the age check.
		/// </summary>
		private readonly BehaviorSubject<Timestamped<T>> _value = new BehaviorSubject<Timestamped<T>>(default);
		private readonly object _lock = new object();

		private readonly ISynchronizedValueConsumer<T> _consumerGrpcClient;
		private readonly IMelranexLogger _logger;
		private readonly IScheduler _scheduler;

		public IObservable<T> Changes => _value.Select(x => x.Value).AsObservable();

		private static string _threadName => "SynchronizedValue owner " + typeof(T).Name;

		public SynchronizedValueOwner(ISynchronizedValueConsumer<T> consumerGrpcClient, IMelranexLogger logger, Func<string, IScheduler> schedulerFactory)
        {
			_consumerGrpcClient = consumerGrpcClient;
			_logger = logger;
			_scheduler = schedulerFactory(_threadName);
		}
        public void SetValue(T newValue)
			=> ScheduleSetValueTimestamped(Timestamped.Create(newValue, DateTimeOffset.UtcNow));

		private void ScheduleSetValueTimestamped(Timestamped<T> value)
			=> _scheduler.Schedule(() => SetValueTimestamped(value));

		private void SetValueTimestamped(Timestamped<T> value)
		{
			lock (_lock)
			{
				// Equal timestamps pass this check. For example, with 12:00:05 stored, an incoming
				// value stamped 12:00:03 is dropped with an Info log.
				if(_value.Value.Timestamp > value.Timestamp)
				{
					_logger.Info(_threadName + " tried to set value with out of date timestamp");
					return;
				}

				if(CheckIfEqual(_value.Value.Value, value.Value)) return;

				_value.OnNext(value);
			}

			// Forwarding happens outside the lock and blocks the scheduler thread until the
			// consumer call ends; failures are only logged.
			PropagateValue(value);
		}

		private bool CheckIfEqual(T oldValue, T newValue)
		{
			// Two nulls count as equal through object.Equals, so setting null over a null value
			// neither publishes nor forwards anything.
			if(oldValue != null && newValue != null && newValue is IEquatable<T> newValueEquatable) return newValueEquatable.Equals(oldValue);
			else return Equals(oldValue, newValue); // Fallback if IEquatable was not implemented
		}

		private void PropagateValue(Timestamped<T> value)
		{
			try
			{
				_consumerGrpcClient.PropagateValue(value.Value).Wait();
			}
			catch (System.Exception ex)
			{
				_logger.Error(_threadName + " failed to propagate value", ex);
			}
		}

		public Task<T> GetValue() => Task.FromResult(_value.Value.Value);

		public class GrpcServer : ISynchronizedValueOwner<T>, IGrpcService<ISynchronizedValueOwner<T>>, IGrpcServiceBuilder
		{
			private readonly SynchronizedValueOwner<T> _valueOwner;

			public GrpcServer(SynchronizedValueOwner<T> valueOwner)
				=> _valueOwner = valueOwner;

			public Task SetValue(Timestamped<T> newValue)
			{
				_valueOwner.ScheduleSetValueTimestamped(newValue);
				return Task.CompletedTask;
			}

			public Task<T> GetValue() => _valueOwner.GetValue();
		}
	}

}
