/*
 * Writes an expression tree as filter text by appending to one StringBuilder during the visit, so
 * the output order is exactly the visit order. ExpressionToString always gets a fresh writer from
 * CreateWriter, so a subtree can be rendered without touching this writer's buffer.
 * WriteExpression then goes through Translate, which visits and reads back the whole buffer. Every
 * binary operand is wrapped in its own parentheses, so precedence never has to be worked out. For
 * example, a && b comes out as "(a) and (b)", with each side written recursively in the same way.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using System.Reflection;

namespace Microsoft.LiveFX.ResourceModel.Query
{
	class ExpressionWriter : SyndicationExpressionVisitor
	{
		/// <summary>
		/// Shared by all visit methods of this instance and never cleared, so a second Translate on
		/// the same writer appends to the earlier text.
		/// </summary>
		private StringBuilder builder;

		internal ExpressionWriter()
		{
			this.builder = new StringBuilder();
		}

		/// <summary>
		/// Because this is virtual, a subclass can return its own writer type, and
		/// ExpressionToString then uses that type.
		/// </summary>
		internal virtual ExpressionWriter CreateWriter()
		{
			return new ExpressionWriter();
		}

		internal string ExpressionToString(Expression e)
		{
			return this.CreateWriter().WriteExpression(e);
		}

		internal virtual string WriteExpression(Expression e)
		{
			return this.Translate(e);
		}

		internal StringBuilder Builder
		{
			get
			{
				return this.builder;
			}
		}

		internal override Expression VisitMemberAccess(MemberExpression m)
		{
			// The source is visited first, so any path text for it is written before this member's
			// name.
			Expression source = this.Visit(m.Expression);
			if (source is ResourceSetExpression)
			{
				// When the source is a resource set, only the separating slash is written and the
				// member name is left out.
				this.builder.Append('/');
			}
			else if (source is ParameterExpression)
			{
				// On the lambda parameter, a property whose type is Resource or derives from it
				// writes nothing; any other member writes its bare name.
				if ((m.Member.MemberType != MemberTypes.Property) || ((((PropertyInfo)m.Member).PropertyType != typeof(Resource)) && (!((PropertyInfo)m.Member).PropertyType.IsSubclassOf(typeof(Resource)))))
				{
					this.builder.Append(m.Member.Name);
				}
			}
			else
			{
				// Members declared on Resource or a subclass get no leading slash; members of
				// other types get a slash separating them from the text already written for their
				// source.
				if ((m.Member.DeclaringType != typeof(Resource)) && (!m.Member.DeclaringType.IsSubclassOf(typeof(Resource))))
				{
					this.builder.Append('/');
				}
				this.builder.Append(m.Member.Name);
			}
			return m;
		}
		internal override Expression VisitConstant(ConstantExpression c)
		{
			string primitive = null;
			// Null is written as the literal null before any conversion is tried.
			if (c.Value == null)
			{
				this.builder.Append("null");
				return c;
			}

			// A non-null value that cannot be converted ends the whole write with
			// InvalidOperationException, and the text written so far stays in the builder.
			if (!SyndicationConvert.TryKeyPrimitiveToString(c.Value, out primitive))
			{
				throw new InvalidOperationException("Strings.ALinq_CouldNotConvert(c.Value)");
			}

			this.builder.Append(primitive);
			return c;
		}

		internal override Expression VisitUnary(UnaryExpression u)
		{
			switch (u.NodeType)
			{
				case ExpressionType.Not:
					this.builder.Append("not");
					this.builder.Append('(');
					this.Visit(u.Operand);
					this.builder.Append(')');
					break;
				case ExpressionType.Negate:
				case ExpressionType.NegateChecked:
					this.builder.Append("-");
					this.builder.Append('(');
					this.Visit(u.Operand);
					this.builder.Append(')');
					break;
				case ExpressionType.Convert:
				case ExpressionType.ConvertChecked:
					// When the operand is the lambda parameter, the output is
					// cast('Full.TypeName'); any other operand gives cast((operand),
					// 'Full.TypeName'), using the target type's full name.
					this.builder.Append("cast");
					this.builder.Append('(');
					if (!(u.Operand is ParameterExpression))
					{
						this.builder.Append('(');
						this.Visit(u.Operand);
						this.builder.Append(')');
						this.builder.Append(',');
						this.builder.Append(' ');
					}

					this.builder.Append('\'');
					this.builder.Append(u.Type.FullName);
					this.builder.Append('\'');
					this.builder.Append(')');
					break;
				case ExpressionType.UnaryPlus:
					break;
				default:
					throw new NotSupportedException("Strings.ALinq_UnsupportedExpression(u.NodeType.ToString())");
			}

			return u;
		}

		/// <summary>
		/// The left operand is written before the operator is checked, so an unsupported operator
		/// throws after "(left) " is already in the builder.
		/// </summary>
		internal override Expression VisitBinary(BinaryExpression b)
		{
			this.builder.Append('(');
			this.Visit(b.Left);
			this.builder.Append(')');
			this.builder.Append(' ');
			switch (b.NodeType)
			{
				// Bitwise and short-circuit forms map to the same word, so a & b and a && b
				// produce identical text.
				case ExpressionType.And:
				case ExpressionType.AndAlso:
					this.builder.Append("and");
					break;
				case ExpressionType.Or:
				case ExpressionType.OrElse:
					this.builder.Append("or");
					break;
				case ExpressionType.Equal:
					this.builder.Append("eq");
					break;
				case ExpressionType.NotEqual:
					this.builder.Append("ne");
					break;
				case ExpressionType.LessThan:
					this.builder.Append("lt");
					break;
				case ExpressionType.LessThanOrEqual:
					this.builder.Append("le");
					break;
				case ExpressionType.GreaterThan:
					this.builder.Append("gt");
					break;
				case ExpressionType.GreaterThanOrEqual:
					this.builder.Append("ge");
					break;
				case ExpressionType.Add:
				case ExpressionType.AddChecked:
					this.builder.Append("add");
					break;
				case ExpressionType.Subtract:
				case ExpressionType.SubtractChecked:
					this.builder.Append("sub");
					break;
				case ExpressionType.Multiply:
				case ExpressionType.MultiplyChecked:
					this.builder.Append("mul");
					break;
				case ExpressionType.Divide:
					this.builder.Append("div");
					break;
				case ExpressionType.Modulo:
					this.builder.Append("mod");
					break;
				// These kinds are listed only to fall through to the default throw.
				case ExpressionType.ArrayIndex:
				case ExpressionType.Coalesce:
				case ExpressionType.ExclusiveOr:
				case ExpressionType.LeftShift:
				case ExpressionType.Power:
				case ExpressionType.RightShift:
				default:
					throw new NotSupportedException("Strings.ALinq_UnsupportedExpression(b.NodeType.ToString())");
			}

			this.builder.Append(' ');
			this.builder.Append('(');
			this.Visit(b.Right);
			this.builder.Append(')');
			return b;
		}

		internal override Expression VisitTypeIs(TypeBinaryExpression b)
		{
			// Mirrors the cast form: isof('Full.TypeName') for the lambda parameter, otherwise
			// isof((expression), 'Full.TypeName').
			this.builder.Append("isof");
			this.builder.Append('(');
			if (!(b.Expression is ParameterExpression))
			{
				this.builder.Append('(');
				this.Visit(b.Expression);
				this.builder.Append(')');
				this.builder.Append(',');
				this.builder.Append(' ');
			}

			this.builder.Append('\'');
			this.builder.Append(b.TypeOperand.FullName);
			this.builder.Append('\'');
			this.builder.Append(')');
			return b;
		}

		/// <summary>
		/// Returns the entire buffer, including anything written before this call.
		/// </summary>
		private string Translate(Expression e)
		{
			this.Visit(e);
			return this.builder.ToString();
		}
	}
}
