/*
 * Stand-in for the expression serializer library that resource scripts use for their conditions,
 * filters and constant bindings. An expression tree (lambda, parameter, constant, member access,
 * unary, binary, method call, new) is written as one XML element per node and read back, naming
 * every type, property and method through the type resolver so the resolver decides what may be
 * used. Constants are written with the DataContractSerializer; a captured local variable is
 * written as the constant it holds.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Linq;

    public class ExpressionSerializer
    {
        private readonly ExpressionSerializationTypeResolver resolver;

        public ExpressionSerializer(ExpressionSerializationTypeResolver resolver)
        {
            this.resolver = resolver;
        }

        public string SerializeToString(Expression expression)
        {
            return Write(expression).ToString(SaveOptions.DisableFormatting);
        }

        public Expression Deserialize(string text)
        {
            return this.Read(XElement.Parse(text), new Dictionary<string, ParameterExpression>());
        }

        public Expression<TDelegate> Deserialize<TDelegate>(string text)
        {
            return (Expression<TDelegate>)this.Deserialize(text);
        }

        private static XElement Write(Expression e)
        {
            XElement x = new XElement(e.NodeType.ToString());
            if (e is LambdaExpression)
            {
                LambdaExpression l = (LambdaExpression)e;
                x.Add(new XAttribute("Type", l.Type.FullName), l.Parameters.Select(Write), Write(l.Body));
            }
            else if (e is ParameterExpression)
            {
                x.Add(new XAttribute("Type", e.Type.FullName), new XAttribute("Name", ((ParameterExpression)e).Name));
            }
            else if (e is ConstantExpression)
            {
                object value = ((ConstantExpression)e).Value;
                x.Add(new XAttribute("Type", e.Type.FullName));
                if (value != null)
                {
                    x.Add(new XAttribute("ValueType", value.GetType().FullName));
                    XDocument d = new XDocument();
                    using (XmlWriter w = d.CreateWriter())
                    {
                        new DataContractSerializer(value.GetType()).WriteObject(w, value);
                    }

                    x.Add(d.Root);
                }
            }
            else if (e is MemberExpression)
            {
                MemberExpression m = (MemberExpression)e;
                if (m.Expression is ConstantExpression && m.Expression.Type.IsDefined(typeof(CompilerGeneratedAttribute), false))
                {
                    return Write(Expression.Constant(Expression.Lambda(e).Compile().DynamicInvoke(), e.Type));
                }

                x.Add(new XAttribute("Type", m.Member.DeclaringType.FullName), new XAttribute(m.Member is FieldInfo ? "Field" : "Property", m.Member.Name));
                if (m.Expression != null)
                {
                    x.Add(Write(m.Expression));
                }
            }
            else if (e is MethodCallExpression)
            {
                MethodCallExpression c = (MethodCallExpression)e;
                AddMethod(x, c.Method);
                if (c.Object != null)
                {
                    x.Add(Write(c.Object));
                }

                x.Add(c.Arguments.Select(Write));
            }
            else if (e is NewExpression)
            {
                NewExpression n = (NewExpression)e;
                x.Add(new XAttribute("Type", e.Type.FullName), n.Arguments.Select(Write));
                if (n.Constructor != null)
                {
                    x.Add(new XAttribute("Params", Names(n.Constructor.GetParameters().Select(p => p.ParameterType))));
                }
            }
            else if (e is UnaryExpression)
            {
                x.Add(new XAttribute("Type", e.Type.FullName), Write(((UnaryExpression)e).Operand));
            }
            else if (e is BinaryExpression)
            {
                BinaryExpression b = (BinaryExpression)e;
                if (b.Method != null)
                {
                    AddMethod(x, b.Method);
                }

                x.Add(new XAttribute("Lift", b.IsLiftedToNull), Write(b.Left), Write(b.Right));
            }
            else
            {
                throw new NotSupportedException(string.Format("Expression of kind {0} cannot be serialized.", e.NodeType));
            }

            return x;
        }

        private static void AddMethod(XElement x, MethodInfo m)
        {
            x.Add(
                new XAttribute("Type", m.DeclaringType.FullName),
                new XAttribute("Method", m.Name),
                new XAttribute("Params", Names(m.GetParameters().Select(p => p.ParameterType))),
                new XAttribute("Generic", Names(m.IsGenericMethod ? m.GetGenericArguments() : Type.EmptyTypes)));
        }

        private static string Names(IEnumerable<Type> types)
        {
            return string.Join("|", types.Select(t => t.FullName));
        }

        private Expression Read(XElement x, Dictionary<string, ParameterExpression> scope)
        {
            ExpressionType kind = (ExpressionType)Enum.Parse(typeof(ExpressionType), x.Name.LocalName);
            List<XElement> children = x.Elements().ToList();
            Func<XElement, Expression> read = c => this.Read(c, scope);
            switch (kind)
            {
                case ExpressionType.Lambda:
                    // The lambda's parameters hide same-named ones of an enclosing lambda.
                    scope = new Dictionary<string, ParameterExpression>(scope);
                    List<ParameterExpression> parameters = new List<ParameterExpression>();
                    foreach (XElement p in children.Take(children.Count - 1))
                    {
                        ParameterExpression parameter = Expression.Parameter(this.TypeOf(p, "Type"), (string)p.Attribute("Name"));
                        scope[parameter.Name] = parameter;
                        parameters.Add(parameter);
                    }

                    return Expression.Lambda(this.TypeOf(x, "Type"), read(children.Last()), parameters);
                case ExpressionType.Parameter:
                    return scope[(string)x.Attribute("Name")];
                case ExpressionType.Constant:
                    object value = null;
                    if (children.Count > 0)
                    {
                        value = new DataContractSerializer(this.TypeOf(x, "ValueType")).ReadObject(children[0].CreateReader());
                    }

                    return Expression.Constant(value, this.TypeOf(x, "Type"));
                case ExpressionType.MemberAccess:
                    Type declaringType = this.TypeOf(x, "Type");
                    Expression instance = children.Count > 0 ? read(children[0]) : null;
                    if (x.Attribute("Field") != null)
                    {
                        return Expression.Field(instance, declaringType.GetField((string)x.Attribute("Field"), ExpressionSerializationTypeResolver.Members));
                    }

                    return Expression.Property(instance, this.resolver.GetProperty(declaringType, (string)x.Attribute("Property"), Type.EmptyTypes));
                case ExpressionType.Call:
                    MethodInfo method = this.MethodOf(x);
                    if (method.IsStatic)
                    {
                        return Expression.Call(method, children.Select(read));
                    }

                    return Expression.Call(read(children[0]), method, children.Skip(1).Select(read));
                case ExpressionType.New:
                    Type type = this.TypeOf(x, "Type");
                    if (x.Attribute("Params") == null)
                    {
                        return Expression.New(type);
                    }

                    return Expression.New(type.GetConstructor(this.TypesOf(x, "Params")), children.Select(read));
                default:
                    if (children.Count == 1)
                    {
                        return Expression.MakeUnary(kind, read(children[0]), this.TypeOf(x, "Type"));
                    }

                    return Expression.MakeBinary(kind, read(children[0]), read(children[1]), (bool)x.Attribute("Lift"), x.Attribute("Method") != null ? this.MethodOf(x) : null);
            }
        }

        private Type TypeOf(XElement x, string attribute)
        {
            return this.resolver.GetType((string)x.Attribute(attribute));
        }

        private Type[] TypesOf(XElement x, string attribute)
        {
            return ((string)x.Attribute(attribute)).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(this.resolver.GetType).ToArray();
        }

        private MethodInfo MethodOf(XElement x)
        {
            return this.resolver.GetMethod(this.TypeOf(x, "Type"), (string)x.Attribute("Method"), this.TypesOf(x, "Params"), this.TypesOf(x, "Generic"));
        }
    }
}
