/*
 * Walks a resource query expression tree and writes it into request-address text, appending to the
 * Builder it inherits. Resource sets become path segments, navigation properties add a slash and
 * the member, and key predicates add the key in parentheses. Skip, take, order and filter options
 * become $-prefixed options after '?', joined by '&'. Inside filter and order expressions, only a
 * fixed set of string methods maps to function names. Conditionals, object and list creation, new
 * arrays and invocations throw NotSupportedException. Translate is the entry point: it visits the
 * tree once and returns the collected text.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Writes query options (URIs) for Astoria. 
    /// </summary>
    internal sealed class UriWriter : ExpressionWriter
    {
        /// <summary>
        /// Private, so instances come only from Translate or CreateWriter.
        /// </summary>
        private UriWriter()
        {
        }

        /// <summary>
        /// Returns a new UriWriter rather than this instance.
        /// </summary>
        internal override ExpressionWriter CreateWriter()
        {
            return new UriWriter();
        }

        internal static string Translate(Expression e)
        {
            // Each translation starts from a fresh writer, and the text appended during the visit
            // is the result.
            UriWriter st = new UriWriter();
            st.Visit(e);
            return st.Builder.ToString();
        }

        /// <summary>
        /// Maps a call on a string method to a function in the filter text, with the target string
        /// written as the first argument. Each case checks the argument count and types of the
        /// overload it accepts, and throws NotSupportedException for anything else. For example,
        /// x.StartsWith(y) becomes startswith(x,y), with x and y written by ExpressionToString.
        /// </summary>
        internal override Expression VisitMethodCall(MethodCallExpression m)
        {
            // Calls on any other type are rejected before the method name is looked at.
            if (m.Method.DeclaringType != typeof(string))
            {
                throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Method calls allowed only on string");
            }

            // An instance call needs a target to become the first function argument. Static calls
            // such as Concat skip this check.
            if (!m.Method.IsStatic && m.Object == null)
            {
                throw new NotSupportedException("Strings.ALinq_MethodNotSupported: null string specified");
            }

            switch (m.Method.Name)
            {
                case "Contains":
                    // Only the single-string overload is accepted; overloads that take a
                    // comparison type or extra arguments fail here.
                    if (m.Arguments.Count != 1 || m.Arguments[0].Type != typeof(string))
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'Contains'");
                    }

                    this.Builder.AppendFormat("contains({0},{1})", this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]));
                    break;

                case "EndsWith":
                    if (m.Arguments.Count != 1 || m.Arguments[0].Type != typeof(string))
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'EndsWith'");
                    }

                    this.Builder.AppendFormat("endswith({0},{1})", this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]));
                    break;

                case "StartsWith":
                    if (m.Arguments.Count != 1 || m.Arguments[0].Type != typeof(string))
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'StartsWith'");
                    }

                    this.Builder.AppendFormat("startswith({0},{1})", this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]));
                    break;

                case "IndexOf":
                    if (m.Arguments.Count != 1 || m.Arguments[0].Type != typeof(string))
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'IndexOf'");
                    }

                    this.Builder.AppendFormat("indexof({0},{1})", this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]));
                    break;

                case "Insert":
                    // Only Insert(int, string) is accepted: s.Insert(2, t) becomes insert(s,2,t),
                    // with the index before the inserted text.
                    if (m.Arguments.Count != 2 || m.Arguments[0].Type != typeof(int) || m.Arguments[1].Type != typeof(string))
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'Insert'");
                    }

                    this.Builder.AppendFormat("insert({0},{1},{2})",
                        this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]), this.ExpressionToString(m.Arguments[1]));
                    break;

                case "ToLower":
                    // Only the parameterless form is accepted, so overloads taking a culture are
                    // rejected.
                    if (m.Arguments.Count != 0)
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'ToLower'");
                    }

                    this.Builder.AppendFormat("tolower({0})", this.ExpressionToString(m.Object));
                    break;

                case "ToUpper":
                    if (m.Arguments.Count != 0)
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'ToUpper'");
                    }

                    this.Builder.AppendFormat("toupper({0})", this.ExpressionToString(m.Object));
                    break;

                case "Trim":
                    // Only the parameterless form is accepted, so a Trim call given characters to
                    // trim is rejected.
                    if (m.Arguments.Count != 0)
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'Trim'");
                    }

                    this.Builder.AppendFormat("trim({0})", this.ExpressionToString(m.Object));
                    break;

                case "Remove":
                    // Both the start-only and the start-and-count forms are accepted, giving
                    // remove(s,start) or remove(s,start,count).
                    if (m.Arguments.Count == 1 && m.Arguments[0].Type == typeof(int))
                    {
                        this.Builder.AppendFormat("remove({0},{1})", this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]));
                    }
                    else if (m.Arguments.Count == 2 && m.Arguments[0].Type == typeof(int) && m.Arguments[1].Type == typeof(int))
                    {
                        this.Builder.AppendFormat("remove({0},{1},{2})", this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]), this.ExpressionToString(m.Arguments[1]));
                    }
                    else
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'Remove'");
                    }

                    break;

                case "Substring":
                    // s.Substring(2, 3) becomes substring(s,2,3), and s.Substring(2) becomes
                    // substring(s,2).
                    if (m.Arguments.Count == 1 && m.Arguments[0].Type == typeof(int))
                    {
                        this.Builder.AppendFormat("substring({0},{1})", this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]));
                    }
                    else if (m.Arguments.Count == 2 && m.Arguments[0].Type == typeof(int) && m.Arguments[1].Type == typeof(int))
                    {
                        this.Builder.AppendFormat("substring({0},{1},{2})", this.ExpressionToString(m.Object), this.ExpressionToString(m.Arguments[0]), this.ExpressionToString(m.Arguments[1]));
                    }
                    else
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'Substring'");
                    }

                    break;

                case "Concat":
                    // Concat is static, so only its two arguments are written. Overloads with
                    // three strings or with object arguments are rejected.
                    if (m.Arguments.Count != 2 || m.Arguments[0].Type != typeof(string) || m.Arguments[1].Type != typeof(string))
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodNotSupported: Invalid arguments to 'Concat'");
                    }

                    this.Builder.AppendFormat("concat({0},{1})", this.ExpressionToString(m.Arguments[0]), this.ExpressionToString(m.Arguments[1]));
                    break;

                default:
                    // Any other string method, such as Replace, is rejected with its name in the
                    // message.
                    throw new NotSupportedException(String.Format("Strings.ALinq_MethodNotSupported: string.{0}", m.Method.Name));
            }

            // The node is returned unchanged; the only output is the appended text.
            return m;
        }

        internal override Expression VisitConditional(ConditionalExpression c)
        {
            // These node kinds have no form in the address, so meeting one anywhere in the tree
            // stops the translation.
            throw new NotSupportedException("Strings.ALinq_ConditionalNotSupported");
        }

        internal override NewExpression VisitNew(NewExpression nex)
        {
            throw new NotSupportedException("Strings.ALinq_NewNotSupported");
        }

        internal override Expression VisitMemberInit(MemberInitExpression init)
        {
            throw new NotSupportedException("Strings.ALinq_MemberInitNotSupported");
        }

        internal override Expression VisitListInit(ListInitExpression init)
        {
            throw new NotSupportedException("Strings.ALinq_ListInitNotSupported");
        }

        internal override Expression VisitNewArray(NewArrayExpression na)
        {
            throw new NotSupportedException("Strings.ALinq_NewArrayNotSupported");
        }

        internal override Expression VisitInvocation(InvocationExpression iv)
        {
            throw new NotSupportedException("Strings.ALinq_InvocationNotSupported");
        }

        internal override Expression VisitNavigationPropertySingletonExpression(NavigationPropertySingletonExpression npse)
        {
            // The source is visited first so the path reads from the root: the source path, then a
            // slash, then the member.
            this.Visit(npse.Source);
            this.Builder.Append('/');
            this.WriteExpression(npse.MemberExpression);
            return npse;
        }

        internal override Expression VisitResourceSetExpression(ResourceSetExpression rse)
        {
            // A navigation set continues its source's path. Any other set starts at the root with
            // a slash and its name, which must be a string constant. Uri.EscapeUriString escapes
            // that name, so a space, for example, becomes %20.
            if (rse.NodeType == (ExpressionType)ResourceExpressionType.ResourceNavigationProperty)
            {
                this.Visit(rse.Source);
                this.Builder.Append('/');
                this.WriteExpression(rse.MemberExpression);
            }
            else
            {
                this.Builder.Append('/');
                this.Builder.Append(Uri.EscapeUriString((string)((ConstantExpression)rse.MemberExpression).Value));
            }

            // Options follow the path in the order QueryOptions.Values yields them, the first
            // after '?' and the rest after '&'. A set Contacts with skip and take options whose
            // amounts write as 10 and 5 gives /Contacts?$skip=10&$top=5.
            if (rse.QueryOptions.Count > 0)
            {
                this.Builder.Append('?');

                // The flag puts '&' only between options, never before the first.
                bool first = true;
                foreach (Expression e in rse.QueryOptions.Values)
                {
                    if (!first)
                    {
                        this.Builder.Append('&');
                    }

                    first = false;

                    // The node type is cast back to ResourceExpressionType to pick the overload
                    // that matches each option class.
                    switch ((ResourceExpressionType)e.NodeType)
                    {
                        case ResourceExpressionType.SkipQueryOption:
                            this.VisitQueryOptionExpression((SkipQueryOptionExpression)e);
                            break;
                        case ResourceExpressionType.TakeQueryOption:
                            this.VisitQueryOptionExpression((TakeQueryOptionExpression)e);
                            break;
                        case ResourceExpressionType.OrderByQueryOption:
                            this.VisitQueryOptionExpression((OrderByQueryOptionExpression)e);
                            break;
                        case ResourceExpressionType.FilterQueryOption:
                            this.VisitQueryOptionExpression((FilterQueryOptionExpression)e);
                            break;
                    }
                }
            }

            return rse;
        }

        internal override Expression VisitKeyPredicateExpression(KeyPredicateExpression kpe)
        {
            // The key follows the source path in parentheses, as path(key), which selects a single
            // entry of that set.
            this.Visit(kpe.Source);
            this.Builder.Append('(');
            this.WriteExpression(kpe.KeyValue);
            this.Builder.Append(')');
            return kpe;
        }

        internal void VisitQueryOptionExpression(SkipQueryOptionExpression sqoe)
        {
            // Written as $skip= followed by the skip amount.
            this.Builder.Append('$');
            this.Builder.Append("skip");
            this.Builder.Append('=');
            this.WriteExpression(sqoe.SkipAmount);
        }

        internal void VisitQueryOptionExpression(TakeQueryOptionExpression tqoe)
        {
            this.Builder.Append('$');
            this.Builder.Append("top");
            this.Builder.Append('=');
            this.WriteExpression(tqoe.TakeAmount);
        }

        internal void VisitQueryOptionExpression(FilterQueryOptionExpression fqoe)
        {
            this.Builder.Append('$');
            this.Builder.Append("filter");
            this.Builder.Append('=');
            this.WriteExpression(fqoe.Predicate);
        }

        internal void VisitQueryOptionExpression(OrderByQueryOptionExpression oboe)
        {
            this.Builder.Append('$');
            this.Builder.Append("orderby");
            this.Builder.Append('=');

            // Selectors are written in list order, separated by commas with none trailing. Only
            // each lambda's body is written, and descending selectors get a trailing desc. Keys A,
            // then B descending, give $orderby=A,B desc.
            for (int i = 0; i < oboe.Selectors.Count; i++)
            {
                OrderByQueryOptionExpression.Selector selector = oboe.Selectors[i];
                this.WriteExpression(selector.Expression.Body);
                if (selector.Descending)
                {
                    this.Builder.Append(' ');
                    this.Builder.Append("desc");
                }

                if (i != oboe.Selectors.Count - 1)
                {
                    this.Builder.Append(',');
                }
            }
        }
    }
}
