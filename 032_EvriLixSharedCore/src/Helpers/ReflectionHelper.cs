using System;
using System.Reflection;

namespace EvriLix.Shared.Core.Helpers;

public static class ReflectionHelper
{
    /// <summary>
    /// Sets an instance field that the object's type or one of its base types declares, public or not
    /// (for example <see cref="Exception"/>'s "_message" on any exception).
    /// </summary>
    public static void SetPrivateFieldValue(this object target, string fieldName, object? value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }
        }

        throw new MissingFieldException(target.GetType().FullName, fieldName);
    }
}
