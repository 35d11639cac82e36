/*
 * Works out the element type of a sequence type by searching for a closed IEnumerable<T> that the
 * type implements. The search tries arrays, then the type's own generic arguments, then every
 * interface recursively, then the base type chain. A small helper treats a property as private
 * when its public accessor is missing or private.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.LiveFX.Client
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Helper methods for the provider and IQueryable types.
    /// </summary>
    internal static class TypeSystem
    {
        /// <summary>
        /// Gets the element type for a generic collection type.
        /// </summary>
        /// <param name="seqType">Collection type to analyze.</param>
        /// <returns>Element type for the collection, possibly the same type as seqType.</returns>
        /// <remarks>
        /// If a non-generic collection is passed, Object is returned.  If 
        /// a non-collection is passed in, the same type is returned back.
        /// </remarks>
        internal static Type GetElementType(Type seqType)
        {
            // For example, List<int> resolves to IEnumerable<int> and yields int, and int[] yields
            // int. A type with no IEnumerable<T> comes back unchanged.
            Type ienum = FindIEnumerable(seqType);
            if (ienum == null)
            {
                return seqType;
            }

            return ienum.GetGenericArguments()[0];
        }

        /// <summary>
        /// Returns true if a property is private.
        /// </summary>
        /// <param name="pi">Property info instance</param>
        /// <returns>true if a given property is private</returns>
        internal static bool IsPrivate(PropertyInfo pi)
        {
            // GetGetMethod and GetSetMethod without arguments return only public accessors, so a
            // property with no public accessor counts as private.
            MethodInfo accessor = pi.GetGetMethod() ?? pi.GetSetMethod();
            return (accessor == null) || accessor.IsPrivate;
        }

        internal static Type FindIEnumerable(Type seqType)
        {
            // String is excluded so it is treated as a single value and not as a sequence of
            // chars.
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
                // Each generic argument is tried as a candidate element type. For
                // Dictionary<string,int> neither IEnumerable<string> nor IEnumerable<int> fits, so
                // the search goes on to the interfaces.
                foreach (Type arg in seqType.GetGenericArguments())
                {
                    Type ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                    if (ienum.IsAssignableFrom(seqType))
                    {
                        return ienum;
                    }
                }
            }

            Type[] interfaces = seqType.GetInterfaces();
            if (interfaces != null && interfaces.Length > 0)
            {
                // The first interface that resolves wins. For the dictionary example this finds
                // IEnumerable<KeyValuePair<string,int>>.
                foreach (Type iface in interfaces)
                {
                    Type ienum = FindIEnumerable(iface);
                    if (ienum != null)
                    {
                        return ienum;
                    }
                }
            }

            // The walk stops below object, so a type with no generic enumerable anywhere in its
            // chain yields null.
            if (seqType.BaseType != null && seqType.BaseType != typeof(object))
            {
                return FindIEnumerable(seqType.BaseType);
            }

            return null;
        }
    }
}
