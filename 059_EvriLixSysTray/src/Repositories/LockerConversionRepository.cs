/*
 * Moves a locker directory from source to destination and reports copy progress to the caller as
 * it goes. When the conversion is not to the cloud, the source's parent directory is deleted after
 * the move.
 */
using System;
using Alphaleonis.Win32.Filesystem;
using EvriLix.Core;
using EvriLix.Core.Communication.Models;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Repositories
{
    [AppScope(Scope.DEFAULT)]
    public class LockerConversionRepository : ILockerConversionRepository
    {
        public void ConvertLocker(string source, string destination, bool convertToCloud, Action<ConversionProgressRequest> lockerTypeConversionProgressAction)
        {
            IO.MoveDirectoryCopyAllowed(source, destination, (totalFileSize, totalBytesTransferred, _, _, _, _, _) =>
            {
                // Progress is scaled to 0–50, not 0–100. For example, 300 of 600 bytes gives 25.
                // An empty total reports 0 instead of dividing by zero.
                long percentage = totalFileSize > 0 ? totalBytesTransferred * 50L / totalFileSize : 0;
                // If the long value does not fit in an int, the reported progress falls back to 0.
                if (!int.TryParse(percentage.ToString(), out int done) )
                {
                    done = 0;
                }

                ConversionProgressRequest request = new(done);
                lockerTypeConversionProgressAction.Invoke(request);
                // The move is never cancelled from this callback.
                return CopyMoveProgressResult.Continue;
            });

            if (!convertToCloud)
            {
                // This deletes the parent of source, not source itself.
                IO.DeleteDirectory(IO.GetParent(source));
            }
        }
    }
}
