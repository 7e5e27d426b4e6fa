using System.Reflection;

namespace EvriLix.Core.Helpers
{
    /// <summary>
    /// Lets an object that is being disposed drop every handler subscribed to its events, so that
    /// nothing raised later reaches the subscribers (and they are no longer kept alive by it).
    /// </summary>
    public static class DisposeHelper
    {
        /// <summary>
        /// Clears the handlers of each field-like event that the object's class (and its bases)
        /// declare; a null object is left alone.
        /// </summary>
        public static void DetachEvents(object obj)
        {
            for (var type = obj?.GetType(); type != null; type = type.BaseType)
            {
                foreach (var eventInfo in type.GetEvents(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    type.GetField(eventInfo.Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(obj, null);
                }
            }
        }
    }
}
