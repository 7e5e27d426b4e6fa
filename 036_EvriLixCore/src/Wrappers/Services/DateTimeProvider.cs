/*
 * Supplies the current local and UTC time through IDateTimeProvider, so callers read the clock
 * from one injectable singleton.
 */
using System;
using EvriLix.Core.Wrappers.Interface;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Core.Wrappers.Services
{
    [AppScope(Scope.Singleton, true)]
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime Now => DateTime.Now;

        public DateTime UtcNow => DateTime.UtcNow;
    }
}
