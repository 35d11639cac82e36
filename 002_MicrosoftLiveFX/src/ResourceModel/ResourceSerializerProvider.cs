/*
 * Creates XML and JSON data contract serializers for a root type. Every serializer includes
 * Resource.KnownTypes in addition to any known types the caller passes. Overloads without a list
 * pass an empty one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Microsoft.LiveFX.ResourceModel
{
    internal static class ResourceSerializerProvider
    {
        internal static DataContractSerializer GetDefaultSerializer(Type type)
        {
            return GetDefaultSerializer(type, Type.EmptyTypes);
        }

        internal static DataContractSerializer GetDefaultSerializer(Type type, IEnumerable<Type> knownTypes)
        {
            // A null list is treated as empty. The caller's types go first, then
            // Resource.KnownTypes, into a new list, so the caller's collection is never changed.
            if (knownTypes == null)
            {
                knownTypes = Type.EmptyTypes;
            }

            List<Type> knownTypeList = new List<Type>(knownTypes);
            knownTypeList.AddRange(Resource.KnownTypes);

            return new DataContractSerializer(type, knownTypeList);
        }

        internal static DataContractJsonSerializer GetJsonSerializer(Type type)
        {
            return GetJsonSerializer(type, Type.EmptyTypes);
        }

        /// <summary>
        /// Follows the same null handling and known-type order as the XML overload.
        /// </summary>
        internal static DataContractJsonSerializer GetJsonSerializer(Type type, IEnumerable<Type> knownTypes)
        {
            if (knownTypes == null)
            {
                knownTypes = Type.EmptyTypes;
            }

            List<Type> knownTypeList = new List<Type>(knownTypes);
            knownTypeList.AddRange(Resource.KnownTypes);

            return new DataContractJsonSerializer(type, knownTypeList);
        }
    }
}
