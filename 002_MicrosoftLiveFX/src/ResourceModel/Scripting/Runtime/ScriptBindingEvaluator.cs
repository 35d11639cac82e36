/*
 * Copies values into a statement's properties according to its bindings. Each binding names a
 * target statement and property path. The value comes from a property of a statement found in an
 * ancestor scope, from a LINQ expression tree, or from a parameter declared on the root statement.
 * Processing stops at the first binding whose target or source cannot be resolved, and the result
 * tells whether every binding was applied. Top-level object and member initializers are applied
 * through reflection, while other expressions are compiled into a lambda and invoked.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;
    using System.Collections.Generic;

    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.ServiceModel.Syndication;
    using Microsoft.Web.Clients;

    internal static class ScriptBindingEvaluator
    {
        /// <summary>
        /// Returns true at once when there are no bindings. Bindings applied before a failure keep
        /// their values: with three bindings where the second source is not found, the first is
        /// set, the loop breaks and false is returned because 1 is not 3. A type mismatch throws
        /// rather than returning false.
        /// </summary>
        internal static bool EvaluateBindings(Statement statement)
        {
            if (statement.Bindings.Count == 0)
            {
                return true;
            }

            int bindingsEvaluated = 0;
            foreach (StatementBinding binding in statement.Bindings)
            {
                // Evaluate target statement and property.
                Statement targetStatement = statement.FindStatement(binding.TargetName);
                if (targetStatement == null)
                {
                    break;
                }

                object targetObject;
                PropertyInfo targetPropertyInfo;
                object[] targetIndices;
                // Resolves the property path to the object that owns the final property, its
                // PropertyInfo and any indexer arguments, so SetValue below can also write through
                // an indexer.
                if (!StatementBinding.EvaluatePropertyBinding(targetStatement, binding.TargetProperty, out targetObject, out targetPropertyInfo, out targetIndices))
                {
                    break;
                }

                // Find source property value.
                object sourcePropertyValue = null;
                if (binding is PropertyBinding)
                {
                    // Evaluate source property.
                    PropertyBinding propertyBinding = (PropertyBinding)binding;
                    Statement sourceStatement = null;
                    // The search starts at the parent and walks upward, so the nearest ancestor
                    // that finds the name wins and the statement itself is never searched.
                    for (Statement ancestorStatement = statement.Parent; ancestorStatement != null && sourceStatement == null; ancestorStatement = ancestorStatement.Parent)
                    {
                        sourceStatement = ancestorStatement.FindStatement(propertyBinding.SourceName);
                    }

                    if (sourceStatement == null)
                    {
                        break;
                    }

                    object sourceObject;
                    PropertyInfo sourcePropertyInfo;
                    object[] sourceIndices;
                    if (!StatementBinding.EvaluatePropertyBinding(sourceStatement, propertyBinding.SourceProperty, out sourceObject, out sourcePropertyInfo, out sourceIndices))
                    {
                        break;
                    }

                    sourcePropertyValue = sourcePropertyInfo.GetValue(sourceObject, sourceIndices);
                }
                else if (binding is ExpressionBinding)
                {
                    ExpressionBinding expressionBinding = (ExpressionBinding)binding;
                    // Expression bindings need no source statement; the value is computed fresh
                    // each time the bindings are evaluated.
                    sourcePropertyValue = EvaluateExpression(expressionBinding.Expression);
                }
                else if (binding is ParameterBinding)
                {
                    ParameterBinding parameterBinding = (ParameterBinding)binding;
                    StatementParameter targetParameter = null;
                    // The root statement must implement ICompilableStatement or the cast throws;
                    // the first parameter whose name matches by ordinal, case-sensitive comparison
                    // is used.
                    foreach (StatementParameter parameter in ((ICompilableStatement)statement.RootStatement).Parameters)
                    {
                        if (parameter.Name.Equals(parameterBinding.ParameterName))
                        {
                            targetParameter = parameter;
                            break;
                        }
                    }

                    if (targetParameter == null)
                    {
                        break;
                    }

                    // A sub-property path is read off the parameter's value; without one, the
                    // whole value is bound.
                    if (!string.IsNullOrEmpty(parameterBinding.ParameterSubProperty))
                    {
                        object paramSourceObject;
                        PropertyInfo paramSourcePropertyInfo;
                        object[] paramSourceIndices;
                        if (!StatementBinding.EvaluatePropertyBinding(targetParameter.Value, parameterBinding.ParameterSubProperty, out paramSourceObject, out paramSourcePropertyInfo, out paramSourceIndices))
                        {
                            break;
                        }

                        sourcePropertyValue = paramSourcePropertyInfo.GetValue(paramSourceObject, paramSourceIndices);
                    }
                    else
                    {
                        sourcePropertyValue = targetParameter.Value;
                    }
                }

                // Null is always assigned without a type check. A non-null value must be
                // assignable to the target's declared type: a string source passes for an object
                // target but throws for an Int32 target.
                if (sourcePropertyValue != null && !targetPropertyInfo.PropertyType.IsAssignableFrom(sourcePropertyValue.GetType()))
                {
                    throw new InvalidOperationException("Type of the source property value does not match that of the target property.");
                }

                targetPropertyInfo.SetValue(targetObject, sourcePropertyValue, targetIndices);
                ++bindingsEvaluated;
            }

            return bindingsEvaluated == statement.Bindings.Count;
        }

        /// <summary>
        /// MemberInit and New create the object through Activator when there are no constructor
        /// arguments, else through the constructor with the evaluated arguments, and MemberInit
        /// then applies each member binding. Any other node is wrapped in
        /// a parameterless lambda, compiled and invoked.
        /// </summary>
        private static object EvaluateExpression(Expression expression)
        {
            object ret = null;
            switch (expression.NodeType)
            {
                case ExpressionType.MemberInit:
                    {
                        MemberInitExpression init = (MemberInitExpression)expression;
                        ret = EvaluateExpression(init.NewExpression);
                        foreach (MemberBinding binding in init.Bindings)
                        {
                            ApplyBinding(ret, binding);
                        }
                    }

                    break;
                case ExpressionType.New:
                    {
                        NewExpression newExpr = (NewExpression)expression;
                        ret = newExpr.Arguments.Count == 0
                            ? Activator.CreateInstance(newExpr.Type)
                            : newExpr.Constructor.Invoke(newExpr.Arguments.Select(a => EvaluateExpression(a)).ToArray());
                    }

                    break;
                default:
                    // Works only for closed expressions; a free parameter would make the lambda
                    // compilation fail.
                    ret = Expression.Lambda(expression).Compile().DynamicInvoke();
                    break;
            }

            return ret;
        }

        private static void ApplyBinding(object instance, MemberBinding binding)
        {
            switch (binding.BindingType)
            {
                case MemberBindingType.Assignment:
                    ApplyAssignmentBinding(instance, (MemberAssignment)binding);
                    break;
                case MemberBindingType.ListBinding:
                    ApplyListBinding(instance, (MemberListBinding)binding);
                    break;
                case MemberBindingType.MemberBinding:
                    ApplyMemberBinding(instance, (MemberMemberBinding)binding);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Assumes the bound member is a property, so the cast throws InvalidCastException for a
        /// field; the assigned value is itself evaluated recursively.
        /// </summary>
        private static void ApplyAssignmentBinding(object instance, MemberAssignment assignment)
        {
            var value = EvaluateExpression(assignment.Expression);
            PropertyInfo pi = (PropertyInfo)assignment.Member;
            pi.SetValue(instance, value, null);
        }

        /// <summary>
        /// A nested initializer such as Address = { City = ... } changes the object already held by
        /// the property instead of replacing it, so the property must be non-null when read.
        /// </summary>
        private static void ApplyMemberBinding(object instance, MemberMemberBinding binding)
        {
            PropertyInfo pi = (PropertyInfo)binding.Member;
            var value = pi.GetValue(instance, null);
            foreach (MemberBinding memberBinding in binding.Bindings)
            {
                ApplyBinding(value, memberBinding);
            }
        }

        /// <summary>
        /// A collection initializer such as Tags = { "x", "y" } calls the element Add method on the
        /// existing collection once per initializer. Each initializer's arguments are packed into
        /// an object[] by compiling a small array-building lambda, so here Add runs twice with one
        /// argument each.
        /// </summary>
        private static void ApplyListBinding(object instance, MemberListBinding binding)
        {
            PropertyInfo pi = (PropertyInfo)binding.Member;
            var target = pi.GetValue(instance, null);

            foreach (ElementInit elementInit in binding.Initializers)
            {
                var args = new List<Expression>(elementInit.Arguments);

                Delegate objectsCreatorDelegate = Expression.Lambda(Expression.NewArrayInit(typeof(object), args.Select(a => (Expression)Expression.Convert(a, typeof(object))).ToArray())).Compile();
                var objects = (object[])objectsCreatorDelegate.DynamicInvoke();

                elementInit.AddMethod.Invoke(target, objects);
            }
        }
    }
}
