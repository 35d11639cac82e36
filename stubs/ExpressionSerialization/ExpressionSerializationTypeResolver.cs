/*
 * Stand-in for the expression serializer library's type resolver: turns the type names, property
 * names and method signatures written in a serialized expression back into reflection objects.
 * Derived resolvers override these to restrict what an expression may use.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;
    using System.Linq;
    using System.Reflection;

    public class ExpressionSerializationTypeResolver
    {
        /// <summary>
        /// Members are looked up on the exact type that declares them, public or not.
        /// </summary>
        internal const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        public virtual Type GetType(string typeName)
        {
            return ResolveType(typeName);
        }

        public virtual PropertyInfo GetProperty(Type declaringType, string name, Type[] types)
        {
            return declaringType.GetProperty(name, Members, null, null, types, null);
        }

        /// <summary>
        /// Finds the method with this name whose parameter types, after applying the generic
        /// arguments to a generic method, are exactly the given ones; null when there is none.
        /// </summary>
        public virtual MethodInfo GetMethod(Type declaringType, string name, Type[] parameterTypes, Type[] genArgTypes)
        {
            foreach (MethodInfo method in declaringType.GetMethods(Members))
            {
                if (method.Name == name && method.GetGenericArguments().Length == genArgTypes.Length)
                {
                    MethodInfo candidate = genArgTypes.Length > 0 ? method.MakeGenericMethod(genArgTypes) : method;
                    if (candidate.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameterTypes))
                    {
                        return candidate;
                    }
                }
            }

            return null;
        }

        public virtual Type GetOrCreateAnonymousType(string name, NameTypePair[] properties, NameTypePair[] ctr_params)
        {
            return ResolveAnonymousType(name, properties, ctr_params);
        }

        /// <summary>
        /// Resolves an assembly-qualified name, or a name of the core library, through the runtime.
        /// </summary>
        protected static Type ResolveType(string typeName)
        {
            return Type.GetType(typeName);
        }

        /// <summary>
        /// Closes the generic anonymous type definition of that name over the constructor's
        /// parameter types.
        /// </summary>
        protected static Type ResolveAnonymousType(string name, NameTypePair[] properties, NameTypePair[] ctr_params)
        {
            Type type = ResolveType(name);
            return type != null && type.IsGenericTypeDefinition ? type.MakeGenericType(ctr_params.Select(p => p.Type).ToArray()) : type;
        }
    }
}
