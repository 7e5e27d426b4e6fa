using System;
using System.Collections.Generic;
using EvriLix.SystemBase.Utils;
using EvriLix.SysTray.Services.Background.Contracts;

namespace EvriLix.SysTray.Services.Background
{
    /// <summary>
    /// Starts every registered periodical task with the tray and stops them when it is disposed.
    /// </summary>
    [AppScope(Scope.SingleInstance, false)]
    public class BackgroundTasksService : IDisposable
    {
        private readonly IEnumerable<IPeriodicalTask> _tasks;

        public BackgroundTasksService(IEnumerable<IPeriodicalTask> tasks)
        {
            _tasks = tasks;

            foreach (var task in _tasks)
            {
                task.Initialize();
            }
        }

        public void Dispose()
        {
            foreach (var task in _tasks)
            {
                task.Dispose();
            }
        }
    }
}
