/*
 * Finds the element type of a sequence type by searching for the IEnumerable<T> it implements. The
 * search checks arrays first, then the type's own generic arguments, then its interfaces
 * recursively, then its base classes. String is never treated as a sequence, and a type with no
 * IEnumerable<T> is its own element type.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    internal static class TypeSystem
    {
        internal static Type GetElementType(Type seqType)
        {
            // For example, int[] gives int, List<string> gives string, and string gives string
            // itself.
            Type ienum = FindIEnumerable(seqType);
            if (ienum == null)
            {
                return seqType;
            }

            return ienum.GetGenericArguments()[0];
        }

        /// <summary>
        /// A property counts as private when it has neither a public getter nor a public setter.
        /// The setter is consulted only when there is no public getter.
        /// </summary>
        internal static bool IsPrivate(PropertyInfo pi)
        {
            MethodInfo mi = pi.GetGetMethod() ?? pi.GetSetMethod();
            return (mi == null || mi.IsPrivate);
        }

        internal static Type FindIEnumerable(Type seqType)
        {
            // String implements IEnumerable<char> but is kept as a single value, so null is
            // returned here.
            if (seqType == null || seqType == typeof(string))
            {
                return null;
            }

            if (seqType.IsArray)
            {
                return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
            }

            if (seqType.IsGenericType)
            {
                // For Dictionary<string,int>, neither IEnumerable<string> nor IEnumerable<int>
                // fits, so the search moves on to the interfaces. There, recursion finds
                // IEnumerable<KeyValuePair<string,int>>.
                foreach (Type arg in seqType.GetGenericArguments())
                {
                    Type enumerable = typeof(IEnumerable<>).MakeGenericType(arg);
                    if (enumerable.IsAssignableFrom(seqType))
                    {
                        return enumerable;
                    }
                }
            }

            Type[] ifaces = seqType.GetInterfaces();
            if (ifaces != null && ifaces.Length > 0)
            {
                foreach (Type iface in ifaces)
                {
                    Type ienum = FindIEnumerable(iface);
                    if (ienum != null) { return ienum; }
                }
            }

            // Object implements no IEnumerable<T>, so reaching it ends the search with null.
            if (seqType.BaseType != null && seqType.BaseType != typeof(object))
            {
                return FindIEnumerable(seqType.BaseType);
            }

            return null;
        }
    }
}
