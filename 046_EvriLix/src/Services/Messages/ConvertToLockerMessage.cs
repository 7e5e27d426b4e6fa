/*
 * Immutable message naming a locker destination kind, the locker's path and the source path, all
 * fixed by the constructor.
 */
using EvriLix.Data.Enums;

namespace EvriLix.Services.Messages 
{
    public class ConvertToLockerMessage 
    {
        public ConvertToLockerMessage(LockerDestinationEnum lockerDestination, string lockerPath, string sourcePath)
        {
            LockerDestination = lockerDestination;
            LockerPath = lockerPath;
            SourcePath = sourcePath;
        }

        public LockerDestinationEnum LockerDestination { get; }
        public string LockerPath { get; }
        public string SourcePath { get; }
    }
}
