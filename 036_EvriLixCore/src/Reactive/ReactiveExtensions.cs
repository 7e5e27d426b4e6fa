/*
 * Lets SelectMany take a Task-returning selector: each source element's Task is merged in as an
 * IObservable<Unit> that emits once the Task completes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace EvriLix.Core.Reactive
{
	public static class ReactiveExtensions
	{
		public static IObservable<Unit> SelectMany<TSource>(this IObservable<TSource> source, Func<TSource, Task> selector)
			=> source.SelectMany(x => selector(x).ToObservable());
	}
}
