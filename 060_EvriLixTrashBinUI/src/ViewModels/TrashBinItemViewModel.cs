/*
 * Plain bindable data holder for one trash bin entry, with no logic of its own; size is kept both
 * as display text and as a byte count, and DaysRemaining is a number here.
 */
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Data.Enums;

namespace EvriLix.TrashBinUI.ViewModels
{
    public class TrashBinItemViewModel : Screen
    {
        public string Name { get; set; }
        public string ItemSize { get; set; }
        public long SizeInBytes { get; set; }
        public string Location { get; set; }
        public string LockerName { get; set; }
        public int DaysRemaining { get; set; }
        public string CloudId { get; set; }
        public ItemType ItemType { get; set; }
        public ImageSource Icon { get; set; }
        public bool IsPlaceholder { get; set; }
    }
}
