/*
 * Holds the locker path and source path of a convert-to-locker request.
 */
namespace EvriLix.Services.LockerDialog.Models
{
    public class ConvertToLockerData
    {
        public string LockerPath { get; set; }

        public string SourcePath { get; set; }
    }
}
