using System;
using System.Linq;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Type tests used by the JSON converters and the designer's object walkers.
    /// </summary>
    internal static class TypeExtensions
    {
        /// <summary>
        /// True for types written as one JSON value: primitives, enums, string, decimal, DateTime,
        /// DateTimeOffset, TimeSpan, Guid, and their nullable forms.
        /// </summary>
        internal static bool IsSimpleSerializationType(this Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            return underlying.IsPrimitive
                || underlying.IsEnum
                || underlying == typeof(string)
                || underlying == typeof(decimal)
                || underlying == typeof(DateTime)
                || underlying == typeof(DateTimeOffset)
                || underlying == typeof(TimeSpan)
                || underlying == typeof(Guid);
        }

        /// <summary>
        /// True if <paramref name="child"/> is, derives from or implements <paramref name="parent"/>.
        /// An open generic parent such as typeof(IEnumerable&lt;&gt;) or typeof(DomCollectionBase&lt;&gt;)
        /// matches any of its constructed forms.
        /// </summary>
        internal static bool InheritsOrImplements(this Type child, Type parent)
        {
            if (child == null || parent == null)
            {
                return false;
            }

            if (!parent.IsGenericTypeDefinition)
            {
                return parent.IsAssignableFrom(child);
            }

            for (Type current = child; current != null; current = current.BaseType)
            {
                if (current.IsGenericType && current.GetGenericTypeDefinition() == parent)
                {
                    return true;
                }
            }

            return parent.IsInterface
                && child.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == parent);
        }
    }
}
