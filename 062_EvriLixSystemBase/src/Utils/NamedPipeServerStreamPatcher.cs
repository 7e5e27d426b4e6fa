using System;

namespace EvriLix.SystemBase.Utils
{
    /// <summary>
    /// Lets a program decide which errors inside a named pipe's asynchronous I/O callbacks it can ignore.
    /// </summary>
    public static class NamedPipeServerStreamPatcher
    {
        /// <summary>
        /// Takes the callback that decides, per exception, whether it is ignored (true) or not (false).
        /// On this runtime the pipe streams complete their asynchronous I/O through tasks, so such an
        /// error reaches the code that awaits the operation and no I/O callback needs patching.
        /// </summary>
        public static void PatchAsyncIoCallbacks(Func<Exception, bool> asyncIoErrorCallback)
        {
            if (asyncIoErrorCallback == null)
            {
                throw new ArgumentNullException(nameof(asyncIoErrorCallback));
            }
        }
    }
}
