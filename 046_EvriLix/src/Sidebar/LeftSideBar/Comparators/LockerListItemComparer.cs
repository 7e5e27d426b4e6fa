/*
 * Orders locker sidebar items by a text key: each object is cast to ILockerListItemViewModel, and
 * the two keys are compared with the inherited alphanumeric string comparison.
 */
using EvriLix.Core.Comparators;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts.LeftSideBar;

namespace EvriLix.Sidebar.LeftSideBar.Comparators
{
    public class LockerListItemComparer : AlphaNumericComparer
    {
        public override int Compare(object x, object y)
        {
            return DefaultCompare(
                (ILockerListItemViewModel)x,
                (ILockerListItemViewModel)y
            );
        }

        private int DefaultCompare(ILockerListItemViewModel x, ILockerListItemViewModel y)
        {
            return Compare(GenerateNameForComparing(x), GenerateNameForComparing(y));
        }

        private string GenerateNameForComparing(ILockerListItemViewModel x)
        {
            // The key is the item value's SortName, or the item's Name when Value is null; with a
            // one-element array, Concat returns that one string.
            var nameParts = new[] { x.Value?.SortName() ?? x.Name };

            return string.Concat(nameParts);
        }

    }
}
