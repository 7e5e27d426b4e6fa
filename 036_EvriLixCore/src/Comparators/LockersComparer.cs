using System.Collections.Generic;
using EvriLix.Core.Extensions;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Comparators
{
    /// <summary>
    /// Orders lockers by the names that the menus and lists show (without the container extension),
    /// as AlphaNumericComparer orders names.
    /// </summary>
    public class LockersComparer : AlphaNumericComparer, IComparer<Locker>
    {
        public int Compare(Locker x, Locker y)
        {
            return base.Compare(x?.ContainerNameUnextended(), y?.ContainerNameUnextended());
        }
    }
}
