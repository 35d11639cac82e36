/*
 * Binds a constant value, rather than another statement's property, to a target property. Only the
 * serialized string form of the constant is persisted, and it is rebuilt into a ConstantExpression
 * on the first read of Expression. On top of the base checks, validation confirms that the string
 * deserializes to a constant, that the constant compiles, and that its type fits the target
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    [DataContract(Name = "ExpressionBinding", Namespace = "http://user.windows.net")]
    internal sealed class ExpressionBinding : StatementBinding
    {
        #region Internal fields

        /// <summary>
        /// Set by the constructor or by deserialization; both the Expression getter and Validate
        /// read from it.
        /// </summary>
        [DataMember(Name = "SourceExpression", EmitDefaultValue = false)]
        internal string sourceExpression;

        #endregion

        #region Private fields

        /// <summary>
        /// Cache of sourceExpression; it is not serialized, so it starts null after
        /// deserialization.
        /// </summary>
        private ConstantExpression expression;

        #endregion

        #region Constructors

        internal ExpressionBinding()
        {
        }

        internal ExpressionBinding(string targetName, string targetProperty, ConstantExpression expression)
            : base(targetName, targetProperty)
        {
            this.expression = expression;

            // A null expression leaves sourceExpression null, and Validate reports that when
            // SourceProperty is checked.
            if (this.expression != null)
            {
                sourceExpression = ResourceScript.DefaultExpressionSerializer.SerializeToString(this.expression);
            }
        }

        #endregion

        #region Public Properties

        public ConstantExpression Expression
        {
            get
            {
                // Deserializes only once; later reads reuse the cached value until Validate
                // replaces it.
                if (expression == null && !string.IsNullOrEmpty(sourceExpression))
                {
                    expression = (ConstantExpression)ResourceScript.DefaultExpressionSerializer.Deserialize(sourceExpression);
                }

                return expression;
            }
        }

        #endregion

        internal override bool Validate(BindingValidationOptions validationOptions, List<ValidationError> errors)
        {
            List<ValidationError> localerrors = new List<ValidationError>();
            // Base errors go into the local list so that they count toward this method's result.
            base.Validate(validationOptions, localerrors);

            if ((validationOptions & BindingValidationOptions.SourceProperty) == BindingValidationOptions.SourceProperty)
            {
                if (string.IsNullOrEmpty(sourceExpression))
                {
                    localerrors.Add(new ValidationError(this, string.Format("No source expression is specified in binding for statement '{0}.'", string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name)));
                }
                else
                {
                    ConstantExpression deserializedExpression = null;
                    try
                    {
                        deserializedExpression = (ConstantExpression)ResourceScript.DefaultExpressionSerializer.Deserialize(sourceExpression);
                    }
                    catch (NotSupportedException nse)
                    {
                        string unsupportedType = "Unknown Type";
                        // When the exception carries the offending type name in its Data under
                        // "UnsupportedType", that name is used; otherwise the message says
                        // "Unknown Type".
                        if (nse.Data.Contains("UnsupportedType"))
                        {
                            unsupportedType = (string)nse.Data["UnsupportedType"];
                        }

                        localerrors.Add(new ValidationError(this, string.Format("Type '{0}' is not supported in Source expression specified in binding for statement '{1}'.", unsupportedType, string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name)));
                    }
                    catch
                    {
                        localerrors.Add(new ValidationError(this, string.Format("Invalid expression specified for property '{0}'.", "SourceExpression")));
                    }

                    // Replaces the cache with the fresh result, or with null when deserialization
                    // failed, so the steps below run only for a constant that deserialized.
                    expression = deserializedExpression;

                    if (expression != null)
                    {
                        // Wraps the constant in a parameterless lambda and compiles it to show
                        // that it can be evaluated.
                        Delegate compiledExpression = System.Linq.Expressions.Expression.Lambda(Expression, new ParameterExpression[0]).Compile();
                        if (compiledExpression == null)
                        {
                            localerrors.Add(new ValidationError(this, string.Format("Source expression specified in binding for statement '{0}' is not valid.", string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name)));
                        }

                        Type unresolvedPropertyOwner;
                        string unresolvedPropertyName;
                        PropertyInfo propInfo = StatementBinding.ResolvePropertyBinding(Target.GetType(), TargetProperty, out unresolvedPropertyOwner, out unresolvedPropertyName);
                        // The target property's type must accept the constant's type: an object
                        // property takes an int constant, but an int property rejects a string
                        // constant. Expression returns the value just cached above.
                        if (!propInfo.PropertyType.IsAssignableFrom(Expression.Type))
                        {
                            localerrors.Add(new ValidationError(this, string.Format("Result of source expression specified in binding for statement '{0}' can not be bound to target property '{1}' as the types do not match.", string.IsNullOrEmpty(Owner.Name) ? Owner.GetType().Name : Owner.Name, TargetProperty)));
                        }
                    }
                }
            }

            errors.AddRange(localerrors);
            return localerrors.Count == 0;
        }
    }
}
