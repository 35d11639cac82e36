/*
 * Restricts which types, properties and methods deserialized expressions may reference. A type
 * name is resolved through the allow-list, then loaded assemblies, then the base resolver, and any
 * result outside the allow-list raises NotSupportedException. The lists are built once from
 * Resource.KnownTypes, a fixed set of framework types and four collection namespaces.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Reflection;

    /// <summary>
    /// ExpressionTypeResolver for Sync Script. 
    /// </summary>
    internal class ResourceScriptExpressionTypeResolver : ExpressionSerializationTypeResolver
    {
        /// <summary>
        /// Key in the exception's Data under which the rejected type name is stored.
        /// </summary>
        internal const string UnsupportedType = "UnsupportedType";
        private static readonly List<Type> SafeTypes;
        private static readonly List<string> SafeNamespaces;
        
        /// <summary>
        /// Runs once per AppDomain, so every resolver instance shares the same lists.
        /// </summary>
        static ResourceScriptExpressionTypeResolver()
        {
            SafeTypes = new List<Type>(Resource.KnownTypes);

            foreach (Type type in Resource.KnownTypes)
            {
                // A closed known generic type also admits its open definition; for example, a
                // known Foo<int> adds Foo<>.
                if (type.IsGenericType && 
                    type.ContainsGenericParameters == false)
                {
                    SafeTypes.Add(type.GetGenericTypeDefinition());
                }
            }

            SafeTypes.Add(typeof(object));
            SafeTypes.Add(typeof(string));
            SafeTypes.Add(typeof(Nullable));
            SafeTypes.Add(typeof(Nullable<>));
            SafeTypes.Add(typeof(Array));
            SafeTypes.Add(typeof(Math));
            SafeTypes.Add(typeof(Convert));
            SafeTypes.Add(typeof(StringComparer));
            SafeTypes.Add(typeof(DateTime));
            SafeTypes.Add(typeof(DateTimeOffset));
            SafeTypes.Add(typeof(decimal));
            SafeTypes.Add(typeof(Guid));
            SafeTypes.Add(typeof(TimeSpan));
            SafeTypes.Add(typeof(Uri));
            SafeTypes.Add(typeof(System.Linq.Enumerable));
            SafeTypes.Add(typeof(Resource));

            // Every type in these four collection namespaces passes, whatever its element types.
            SafeNamespaces = new List<string>(new string[] 
            {
                typeof(System.Collections.ICollection).Namespace,
                typeof(System.Collections.Generic.ICollection<>).Namespace,
                typeof(System.Collections.ObjectModel.ReadOnlyCollection<>).Namespace,
                typeof(System.Collections.Specialized.StringCollection).Namespace
            });
        }

        internal ResourceScriptExpressionTypeResolver()
        {
        }

        public override Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            Type type = null;

            // Only names in Statement's namespace are first matched against the list, by exact,
            // case-sensitive FullName.
            if (typeName.StartsWith(typeof(Statement).Namespace))
            {
                foreach (Type t in SafeTypes)
                {
                    if (t.FullName.Equals(typeName))
                    {
                        type = t;
                        break;
                    }
                }
            }
            
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Matching ignores case, does not throw, and the first loaded assembly that
                    // contains a match wins.
                    type = assembly.GetType(typeName, false, true);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            
            if (type == null)
            {
                // Basics types are not presenting in the above assemlies
                // We will resolve it by using .net's type resolver
                type = ResolveType(typeName);
            }

            // A type resolved by any route is still returned only if it passes IsSafeType.
            if (IsSafeType(type))
            {
                return type;
            }
            else
            {
                NotSupportedException ex = new NotSupportedException(string.Format("Use of Type {0} is not supported in expression.", type.FullName));
                ex.Data[UnsupportedType] = typeName;
                throw ex;
            }
        }

        public override PropertyInfo GetProperty(Type declaringType, string name, Type[] types)
        {
            PropertyInfo info = base.GetProperty(declaringType, name, types);
            
            // A property is dropped when it has a getter that is not public; a property with no
            // getter is kept.
            if (info.GetGetMethod(true) != null && info.GetGetMethod(true).IsPublic == false)
            {
                info = null;
            }

            return info;
        }

        public override MethodInfo GetMethod(Type declaringType, string name, Type[] parameterTypes, Type[] genArgTypes)
        {
            MethodInfo info = base.GetMethod(declaringType, name, parameterTypes, genArgTypes);

            // Non-public methods resolve to null, so an expression cannot call them.
            if (info.IsPublic == false)
            {
                info = null;
            }

            return info;
        }

        public override Type GetOrCreateAnonymousType(string name, NameTypePair[] properties, NameTypePair[] ctr_params)
        {
            return ResolveAnonymousType(name, properties, ctr_params);
        }

        /// <summary>
        /// A null type fails. Primitives, enums, arrays of any element type and delegates pass
        /// outright; other types need an exact list match or an allowed namespace. For example,
        /// Dictionary&lt;string,int&gt; passes through System.Collections.Generic.
        /// </summary>
        protected bool IsSafeType(Type type)
        {
            bool isSafe = false;
            if (type != null)
            {
                isSafe = type.IsPrimitive || type.IsEnum || type.IsArray || typeof(Delegate).IsAssignableFrom(type);
                if (isSafe == false)
                {
                    isSafe = SafeTypes.Contains(type);
                }

                if (isSafe == false)
                {
                    isSafe = SafeNamespaces.Contains(type.Namespace);
                }
            }

            return isSafe;
        }
    }
}
