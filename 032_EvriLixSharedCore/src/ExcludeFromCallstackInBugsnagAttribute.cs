/*
 * A marker attribute with no members, placed on HttpResponseMessageExtensions.
 */
using System;

namespace EvriLix.Shared.Core
{
    public class ExcludeFromCallstackInBugsnagAttribute : Attribute
    {
    }
}
