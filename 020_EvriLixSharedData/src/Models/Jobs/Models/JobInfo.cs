/*
 * Typed job base whose change stream yields the concrete job type.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace EvriLix.Shared.Data.Models.Jobs.Models
{
    public abstract class JobInfo<T> : JobInfo
        where T : JobInfo<T>
    {
        /// <summary>
        /// Cast throws InvalidCastException downstream if Subject emits anything but T.
        /// </summary>
        public IObservable<T> AsObservable() => Subject.AsObservable().Cast<T>();
    }
}
