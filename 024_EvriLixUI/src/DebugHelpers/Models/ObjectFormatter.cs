/*
 * Turns any object into an indented, multi-line text dump for debug display. Format starts the
 * walk, and FormatValue picks how to print each value. Simple and leaf values print inline,
 * delegates become a marker, collections go to FormatEnumerable, and other objects go to
 * FormatObject, which recurses into public instance properties and fields found by
 * GetVisibleMembers. Depth and item limits keep cyclic or huge graphs bounded. Indentation is
 * counted in units of two spaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EvriLix.UI.DebugHelpers.Models;

public static class ObjectFormatter
{
    /// <summary>
    /// Levels 0 through 4 are expanded, and anything deeper prints as "...".
    /// </summary>
    private const int MaxDepth = 4;
    /// <summary>
    /// Collections show at most this many items, followed by a "..." line when more exist.
    /// </summary>
    private const int MaxCollectionItems = 20;

    public static string Format(object obj)
    {
        // A null root prints "(null)", while nested nulls print "null" or "—".
        if (obj == null)
            return "(null)";

        var sb = new StringBuilder();
        FormatValue(sb, obj, indent: 0, depth: 0);

        return sb.ToString();
    }

    private static void FormatValue(StringBuilder sb, object value, int indent, int depth)
    {
        if (value == null)
        {
            sb.Append("null");

            return;
        }

        // Checked before any type test, so even simple values past the limit print as "...".
        if (depth > MaxDepth)
        {
            sb.Append("...");

            return;
        }

        var type = value.GetType();

        // Leaf types are value types whose own ToString is the only useful view, so they print
        // inline rather than as member lists.
        if (IsSimpleType(type) || IsLeafType(type))
        {
            sb.Append(value);

            return;
        }

        if (value is Delegate)
        {
            sb.Append("<func>");
            return;
        }

        // Strings are also IEnumerable but are caught by IsSimpleType above, so they never reach
        // this branch.
        if (value is IEnumerable enumerable and not string)
        {
            FormatEnumerable(sb, enumerable, indent, depth);

            return;
        }

        FormatObject(sb, value, indent, depth);
    }

    /// <summary>
    /// Prints the short type name on its own line, then one aligned "name  value" line per member;
    /// only the nested values receive the indent.
    /// </summary>
    private static void FormatObject(StringBuilder sb, object obj, int indent, int depth)
    {
        var type = obj.GetType();
        var typeName = GetShortTypeName(type);
        sb.AppendLine(typeName);

        var members = GetVisibleMembers(type);
        if (members.Count == 0)
            return;

        // Names are padded to the longest one so the values line up in a column.
        var padding = members.Max(m => m.Name.Length);
        var innerIndent = new string(' ', indent * 2);

        foreach (var (name, memberType, get) in members)
        {
            object memberValue;

            try
            {
                // A getter that throws shows "<error>", so one bad property does not abort the
                // whole dump.
                memberValue = get(obj);
            }
            catch
            {
                memberValue = "<error>";
            }

            // Members are filtered again at runtime because a property typed as object can still
            // hold a delegate.
            if (memberValue is Delegate)
                continue;

            sb.Append(innerIndent);
            sb.Append(name.PadRight(padding));
            sb.Append("  ");

            if (memberValue == null)
            {
                sb.AppendLine("—");
            }
            else if (IsSimpleType(memberValue.GetType()))
            {
                sb.AppendLine(memberValue.ToString());
            }
            else
            {
                // The nested indent clears the name column. With indent 0 and padding 8, nested
                // lines get (0+4+1)*2 = 10 spaces, which matches the 8-character name plus the
                // two-space gap.
                FormatValue(sb, memberValue, indent + (padding / 2) + 1, depth + 1);

                // Nested formatters may end without a newline, for example after "(empty)", so one
                // is added to keep each member on its own line.
                if (sb.Length > 0 && sb[^1] != '\n')
                    sb.AppendLine();
            }
        }
    }

    private static void FormatEnumerable(StringBuilder sb, IEnumerable enumerable, int indent, int depth)
    {
        var items = new List<object>();
        // Enumeration stops after MaxCollectionItems + 1 items. The extra item only signals that
        // more exist, so with 30 items the header reads "[21 items]" and a "..." line follows the
        // 20 shown.
        foreach (var item in enumerable)
        {
            items.Add(item);

            if (items.Count > MaxCollectionItems)
                break;
        }

        if (items.Count == 0)
        {
            // An empty collection prints inline with no newline, and callers add one when needed.
            sb.Append("(empty)");
            return;
        }

        sb.AppendLine($"[{items.Count} items]");

        var innerIndent = new string(' ', indent * 2);

        for (var i = 0; i < Math.Min(items.Count, MaxCollectionItems); i++)
        {
            sb.Append(innerIndent);
            sb.Append($"[{i}] ");
            FormatValue(sb, items[i], indent + 2, depth + 1);

            if (sb.Length > 0 && sb[^1] != '\n')
                sb.AppendLine();
        }

        if (items.Count > MaxCollectionItems)
        {
            sb.Append(innerIndent);
            sb.AppendLine("...");
        }
    }

    /// <summary>
    /// Returns public instance properties, then public instance fields. Indexers and delegate-typed
    /// members are skipped, and a field whose name matches a property is dropped.
    /// </summary>
    private static List<(string Name, Type Type, Func<object, object> Get)> GetVisibleMembers(Type type)
    {
        var members = new List<(string, Type, Func<object, object>)>();
        var seenNames = new HashSet<string>(StringComparer.Ordinal);

        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        foreach (var prop in properties)
        {
            if (prop.GetIndexParameters().Length > 0)
                continue;

            if (typeof(Delegate).IsAssignableFrom(prop.PropertyType))
                continue;

            seenNames.Add(prop.Name);
            members.Add((prop.Name, prop.PropertyType, obj => prop.GetValue(obj)));
        }

        var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        foreach (var field in fields)
        {
            if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                continue;

            if (seenNames.Contains(field.Name))
                continue;

            members.Add((field.Name, field.FieldType, obj => field.GetValue(obj)));
        }

        return members;
    }

    private static bool IsLeafType(Type type)
    {
        if (!type.IsValueType)
            return false;

        // GetMethod returns the most derived public parameterless ToString, so a declaring type of
        // object or ValueType means the type has no override.
        var overridesToString = type.GetMethod("ToString", Type.EmptyTypes);
        var hasBuiltInToString = overridesToString != null &&
                                 overridesToString.DeclaringType != typeof(object) &&
                                 overridesToString.DeclaringType != typeof(ValueType);

        if (!hasBuiltInToString)
            return false;

        // A struct with visible members is expanded member by member even if it overrides
        // ToString.
        var hasVisibleMembers = GetVisibleMembers(type).Count > 0;

        return !hasVisibleMembers;
    }

    private static bool IsSimpleType(Type type)
    {
        // Nullable<T> is judged by its T.
        type = Nullable.GetUnderlyingType(type) ?? type;

        return type.IsPrimitive ||
               type.IsEnum ||
               type == typeof(string) ||
               type == typeof(decimal) ||
               type == typeof(DateTime) ||
               type == typeof(DateTimeOffset) ||
               type == typeof(TimeSpan) ||
               type == typeof(Guid);
    }

    private static string GetShortTypeName(Type type)
    {
        var name = type.Name;

        var backtickIndex = name.IndexOf('`');
        // Generic names carry an arity suffix, as in "List`1", which is cut at the backtick.
        if (backtickIndex > 0)
            name = name[..backtickIndex];

        if (type.IsGenericType)
        {
            // Arguments are shortened recursively, so Dictionary<string, List<int>> becomes
            // "Dictionary<String, List<Int32>>".
            var genericArgs = string.Join(", ", type.GetGenericArguments().Select(GetShortTypeName));

            return $"{name}<{genericArgs}>";
        }

        return name;
    }
}
