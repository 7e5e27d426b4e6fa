using System.Reflection;

namespace EvriLix.Shared.Core;

public static class ReflectionHelper
{
    /// <summary>
    /// Sets a private instance field, looked up on the object's type and then on its base types
    /// (Exception._message for an exception of any type).
    /// </summary>
    public static void SetPrivateFieldValue(this object obj, string fieldName, object value)
    {
        for (var type = obj.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null)
            {
                field.SetValue(obj, value);
                return;
            }
        }

        throw new ArgumentOutOfRangeException(nameof(fieldName), $"Field `{fieldName}` was not found in {obj.GetType().FullName}.");
    }
}
