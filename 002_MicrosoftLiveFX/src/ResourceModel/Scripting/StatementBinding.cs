/*
 * Links a named target statement and one of its properties to the statement that owns the binding,
 * and checks or walks that link through reflection. Only the target's name and property path are
 * serialized. The target statement and the owner are held in memory only, so after deserialization
 * Target is found lazily by name through the owner. Validate reports missing targets, missing or
 * nested paths, and paths the target's type does not have; it uses ResolvePropertyBinding, which
 * works on types, while EvaluatePropertyBinding walks the same path on a live object. Both split
 * the path on dots and pass each segment to ParsePropertyName, which accepts one integer or
 * quoted-string indexer at the end of a segment.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    [DataContract(Name = "StatementBinding", Namespace = "http://user.windows.net")]
    public abstract class StatementBinding
    {
        #region Internal fields
        /// <summary>
        /// Separates nested members in a property path; Validate rejects a path that contains it
        /// unless NestedTargetProperty is set.
        /// </summary>
        internal const string PropertySeparator = ".";

        [DataMember(Name = "Target", EmitDefaultValue = false)]
        internal string targetName;

        [DataMember(Name = "TargetProperty", EmitDefaultValue = false)]
        internal string targetProperty;
        #endregion

        #region Private fields

        /// <summary>
        /// Not serialized; it is filled by the constructor or the Target setter, or looked up from
        /// targetName on a read of Target.
        /// </summary>
        private Statement targetStatement;
        /// <summary>
        /// Not serialized; it must be set before Target can resolve by name, and every validation
        /// error message reads its Name, so it must be non-null whenever an error is reported.
        /// </summary>
        internal Statement owner;

        #endregion

        #region Contructors

        internal StatementBinding()
        {
        }

        internal StatementBinding(string targetName, string targetProperty)
        {
            this.targetName = targetName;
            this.targetProperty = targetProperty;
        }

        /// <summary>
        /// target is dereferenced for its name, so it must not be null; the name is copied as a
        /// string at construction.
        /// </summary>
        internal StatementBinding(Statement target, string targetProperty)
        {
            targetStatement = target;
            targetName = target.Name;
            this.targetProperty = targetProperty;
        }

        #endregion

        #region Public Properties

        public Statement Target
        {
            get
            {
                // The lookup is skipped without an owner or a name, and a null result leaves
                // targetStatement null, so the next read searches again.
                if (targetStatement == null && !string.IsNullOrEmpty(targetName) && owner != null)
                {
                    targetStatement = owner.FindStatement(targetName);
                }

                return targetStatement;
            }

            // Assigning null clears the cached statement but keeps the old targetName, so a later
            // read of Target may look it up again by that name.
            internal set
            {
                targetStatement = value;

                if (targetStatement != null)
                    targetName = targetStatement.Name;
            }
        }

        internal string TargetName
        {
            get
            {
                return targetName;
            }
        }

        internal Statement Owner
        {
            get
            {                
                return owner;
            }

            set
            {
                owner = value;
            }
        }

        public string TargetProperty
        {
            get
            {
                return targetProperty;
            }
        }

        #endregion


        /// <summary>
        /// Throws one InvalidOperationException that lists every error, each on its own line, and
        /// returns normally when there are none.
        /// </summary>
        internal void Validate(BindingValidationOptions validationOptions)
        {
            List<ValidationError> errors = new List<ValidationError>();
            Validate(validationOptions, errors);

            if (errors.Count > 0)
            {
                string message = @"Invalid binding found.";
                foreach (ValidationError error in errors)
                {
                    message += "\r\n" + error.ToString();
                }

                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Gathers this binding's errors in a local list, appends them to errors, and returns true
        /// only when this call added none; errors already in the list do not affect the result.
        /// Each group of checks runs only when its flag is set in validationOptions.
        /// </summary>
        internal virtual bool Validate(BindingValidationOptions validationOptions, List<ValidationError> errors)
        {          
            List<ValidationError> localerrors = new List<ValidationError>();

            if ((validationOptions & BindingValidationOptions.TargetStatement) == BindingValidationOptions.TargetStatement)
            {
                // Reading Target here may trigger the lookup by name through Owner.
                if (Target == null)
                {
                    localerrors.Add(new ValidationError(this, string.Format("Statement '{0}' specified as target of binding for statement '{1}' cound not be found.", TargetName, string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name)));
                }

                // A target set directly by object but with no name cannot be looked up again by
                // name, because the getter skips the lookup for an empty name.
                if (Target != null && string.IsNullOrEmpty(TargetName))
                {
                    localerrors.Add(new ValidationError(this, string.Format("Target of binding specified on statement '{0}' needs to have a unique name.", string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name)));
                }
            }

            if ((validationOptions & BindingValidationOptions.TargetProperty) == BindingValidationOptions.TargetProperty)
            {
                if (string.IsNullOrEmpty(targetProperty))
                {
                    localerrors.Add(new ValidationError(this, string.Format("Target property was not specified in binding for statement '{0}'.", string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name)));                    
                }
                else if ((validationOptions & BindingValidationOptions.NestedTargetProperty) != BindingValidationOptions.NestedTargetProperty && TargetProperty.Contains(PropertySeparator))
                {
                    localerrors.Add(new ValidationError(this, string.Format("Target property '{0}' specified in binding for statement '{1}' cannot point to nested members.", TargetProperty, string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name)));
                }
            }

            // The type check needs both a resolved target and a non-empty path, so it runs only
            // when both flags are set and the earlier checks found both.
            if ((validationOptions & BindingValidationOptions.TargetStatement) == BindingValidationOptions.TargetStatement && Target != null && 
                (validationOptions & BindingValidationOptions.TargetProperty) == BindingValidationOptions.TargetProperty && !string.IsNullOrEmpty(TargetProperty))
            {
                Type unresolvedPropertyOwner;
                string unresolvedPropertyName;
                // Resolution uses the target's runtime type, so properties declared only on a
                // derived statement type are found.
                PropertyInfo propInfo = ResolvePropertyBinding(Target.GetType(), TargetProperty, out unresolvedPropertyOwner, out unresolvedPropertyName);
                if (propInfo == null)
                {
                    localerrors.Add(new ValidationError(this, string.Format("Target property '{0}' specified in the binding for statement '{1}' is not supported by target statement '{2}'", TargetProperty, string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name, TargetName)));
                }
            }

            errors.AddRange(localerrors);
            return localerrors.Count == 0;
        }

        /// <summary>
        /// Walks propertyPath on a live object. Every segment but the last is read with GetValue,
        /// so on success resolvedObject is the owner of the final property, resolvedPropertyInfo is
        /// that property, and indexers are the final segment's indexers, ready for GetValue or
        /// SetValue. For "A.B" on target t, the loop reads t.A and stops, returning t.A with the
        /// PropertyInfo of B. It returns false with all outputs null if any segment fails to parse,
        /// is empty, meets a null object, or names no public instance property.
        /// </summary>
        internal static bool EvaluatePropertyBinding(object target, string propertyPath, out object resolvedObject, out PropertyInfo resolvedPropertyInfo, out object[] indexers)
        {
            resolvedObject = target;
            resolvedPropertyInfo = null;
            indexers = null;

            int currentResolvedPropertyLevel = 0;
            string[] tokens = propertyPath.Split(new char[] { '.' });
            foreach (string token in tokens)
            {
                string currentProperty = token;
                // currentProperty and indexers are replaced on each pass, so only the last
                // segment's indexers survive the loop.
                if (!ParsePropertyName(token, out currentProperty, out indexers))
                {
                    break;
                }

                if (String.IsNullOrEmpty(currentProperty) || (resolvedObject == null))
                {
                    break;
                }

                resolvedPropertyInfo = resolvedObject.GetType().GetProperty(currentProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                if (resolvedPropertyInfo == null)
                {
                    break;
                }

                // For an indexed segment such as "Items[2]", the collection held by Items is read
                // and the PropertyInfo switches to the "Item" indexer of its type; if the collection
                // is null or that lookup throws or finds nothing, the segment fails.
                if (indexers != null)
                {
                    resolvedObject = resolvedPropertyInfo.GetValue(resolvedObject, null);
                    if (resolvedObject == null)
                    {
                        break;
                    }
                    try
                    {
                        resolvedPropertyInfo = resolvedPropertyInfo.PropertyType.GetProperty("Item", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                    }
                    catch
                    {
                        resolvedPropertyInfo = null;
                    }
                    if (resolvedPropertyInfo == null)
                    {
                        break;
                    }
                }

                // The final segment is not read, so its owner is returned rather than its value.
                if (currentResolvedPropertyLevel < tokens.Length - 1)
                {
                    resolvedObject = resolvedPropertyInfo.GetValue(resolvedObject, indexers);
                }

                currentResolvedPropertyLevel++;
            }

            // The counter reaches the segment count only when no break occurred, which is the only
            // success condition.
            if (currentResolvedPropertyLevel != tokens.Length)
            {
                resolvedObject = null;
                resolvedPropertyInfo = null;
                indexers = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the PropertyPath.
        /// </summary>
        /// <param name="targetType">Target type from which the property path originates.</param>
        /// <param name="propertyPath">Property path to resolve.</param>
        /// <param name="unresolvedPropertyOwner">If the given property does not exist, unresolvedPropertyOwner specifies the last resolved owner.</param>
        /// <param name="unresolvedPropertyName">If the given property does not exist, unresolvedPropertyName specifies the last resolved property name.</param>
        /// <returns>resolved PropertyInfo</returns>
        protected internal static PropertyInfo ResolvePropertyBinding(Type targetType, string propertyPath, out Type unresolvedPropertyOwner, out string unresolvedPropertyName)
        {
            PropertyInfo resolvedPropertyInfo = null;
            unresolvedPropertyOwner = null;
            unresolvedPropertyName = String.Empty;

            int currentResolvedPropertyLevel = 0;
            // Works on types only, so no getter runs and null values along the path cannot stop
            // resolution.
            string[] tokens = propertyPath.Split(new char[] { '.' });
            foreach (string token in tokens)
            {
                string currentProperty = token;
                object[] indexers;
                if (!ParsePropertyName(token, out currentProperty, out indexers))
                {
                    break;
                }

                if (String.IsNullOrEmpty(currentProperty))
                    break;

                resolvedPropertyInfo = targetType.GetProperty(currentProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                if (resolvedPropertyInfo == null)
                {
                    break;
                }

                // An indexed segment resolves to the "Item" indexer of the property's type, so
                // "Items[0].Name" continues from the type that indexer returns.
                if (indexers != null)
                {
                    try
                    {
                        resolvedPropertyInfo = resolvedPropertyInfo.PropertyType.GetProperty("Item", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                    }
                    catch
                    {
                        resolvedPropertyInfo = null;
                    }
                }

                // Covers a null from the indexer lookup, for a property type that has no public
                // "Item" property.
                if (resolvedPropertyInfo == null)
                {
                    break;
                }

                targetType = resolvedPropertyInfo.PropertyType;
                currentResolvedPropertyLevel++;
            }

            // On failure the owner is the last type reached and the name is the failing segment as
            // written, brackets included; for "Items[x]" the owner is the original target type and
            // the name is "Items[x]".
            if (currentResolvedPropertyLevel < tokens.Length)
            {
                unresolvedPropertyOwner = targetType;
                unresolvedPropertyName = tokens[currentResolvedPropertyLevel];
                return null;
            }

            unresolvedPropertyOwner = null;
            unresolvedPropertyName = string.Empty;

            return resolvedPropertyInfo;
        }

        /// <summary>
        /// Splits one path segment into a property name and its indexer: "Items" gives "Items" with
        /// no indexers, "Items[2]" gives "Items" with the int 2, and Map["k"] gives "Map" with the
        /// string k. It returns false when a bracket is at the start, the brackets are out of
        /// order, they do not close the segment, the indexer is empty, or it holds anything other
        /// than an integer or a quoted string. On every false return propertyName still holds the
        /// whole input.
        /// </summary>
        internal static bool ParsePropertyName(string property, out string propertyName, out object[] indexers)
        {
            indexers = null;
            propertyName = property;
            int indexerStart = property.IndexOf('[');
            int indexerEnd = property.IndexOf(']');
            // Only the first '[' and the first ']' are located, so a second indexer such as
            // "A[0][1]" fails the check that ']' ends the segment.
            if (indexerStart == -1 && indexerEnd == -1)
            {
                return true;
            }
            else if (indexerStart < 1 || indexerStart > indexerEnd || indexerStart == indexerEnd || indexerEnd != property.Length - 1)
            {
                return false;
            }
            else
            {
                string indexer = property.Substring(indexerStart + 1, indexerEnd - indexerStart - 1);

                if (indexer.Length == 0)
                {
                    return false;
                }

                // Only the first character is tested, so "2a" passes here; Int32.Parse then
                // throws, the catch leaves indexers null, and the method returns false. A number
                // outside the Int32 range fails the same way.
                if (Char.IsNumber(indexer[0]))
                {
                    try
                    {
                        indexers = new object[] { Int32.Parse(indexer) };
                    }
                    catch
                    {
                    }
                }
                else if (indexer.Length >= 3 && indexer[0] == '\"' && indexer[indexer.Length - 1] == '\"')
                {
                    // The length check requires at least one character between the quotes, so two
                    // quotes alone are rejected; the quotes are stripped before the text becomes
                    // the indexer.
                    indexer = indexer.Substring(1, indexer.Length - 2);
                    indexers = new object[] { indexer };
                }
                else
                {
                    return false;
                }

                if (indexers != null)
                {
                    propertyName = property.Substring(0, indexerStart);
                    return true;
                }

                // otherwise indexer is not supported
                return false;
            }
        }
    }
}
