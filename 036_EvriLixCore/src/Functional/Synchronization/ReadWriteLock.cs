using System;
using System.Threading;

namespace EvriLix.Core.Functional.Synchronization
{
    /// <summary>
    /// Many readers or one writer; each lock is held until the returned object is disposed. The same
    /// thread may take the lock again while it holds it.
    /// </summary>
    public class ReadWriteLock : IDisposable
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public IDisposable ReadLock()
        {
            _lock.EnterReadLock();
            return new Releaser(_lock.ExitReadLock);
        }

        public IDisposable WriteLock()
        {
            _lock.EnterWriteLock();
            return new Releaser(_lock.ExitWriteLock);
        }

        public void Dispose()
        {
            _lock.Dispose();
        }

        private sealed class Releaser : IDisposable
        {
            private Action _release;

            public Releaser(Action release)
            {
                _release = release;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _release, null)?.Invoke();
            }
        }
    }
}
