/*
 * Models SQL where conditions as a tree: inner nodes join their children with AND or OR, and
 * leaves compare one column with parameter values. GenNode builds such a tree from a lambda over
 * an EntityBase type. It walks the expression body recursively, turning && and || into inner nodes
 * and comparisons into leaves whose values are evaluated at once. The alias and table-type helpers
 * then walk the finished tree to find the table each condition belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace PELTAVIK.COM.ArsenalDB
{
    public class WhereNode
    {
        /// <summary>
        /// 分為NODE與LEAF。ENodeOperation為Node用，EColumnOperation是Leaf用
        /// LEAF--><code>ColumnParameters參數的先後順序即為SQL語法的順序</code>
        /// </summary>
        public enum EColumnOperation
        {
            EOT_UNKNOWN,
            EOT_EQ,
            EOT_NEQ,
            EOT_LT,
            EOT_LTEQ,
            EOT_GT,
            EOT_GTEQ,
            EOT_IN,
            /// <summary>
            /// SQL的Between語法很奇怪，並存異上下限不同Type的特性(ex: 20181120 ~ 20690530 00:02:56)。保留此功能，但跨Type將直接拋出WhereNode LEAF行為不合法的API錯誤
            /// </summary>
            EOT_BETWEEN,
            /// <summary>
            /// 當leaf為ISNULL時，ColumnParameters作用不明，查詢時會忽略此設定值
            /// </summary>
            EOT_ISNULL,
            EOT_LIKE,
            EOT_NOTLIKE,
            EOT_NOTIN,
            EOT_COLUMEQ,
            EOT_ISNOTNULL,
            EOT_EQSQL,
            EOT_MATCHEXP,
            EOT_NOTMATCHEXP,
            EOT_NEQSQL,
            EOT_INSQL,
            EOT_NOTINSQL,
            EOT_EXISTS,
            EOT_NOTEXISTS,
            EOT_COLUMNEQ,
            EOT_COLUMNLT,
            EOT_COLUMNLTEQ,
            EOT_COLUMNGT,
            EOT_COLUMNGTEQ,
        }
        /// <summary>
        /// A leaf keeps ENO_UNKNOWN here, because init never sets NodeOperation.
        /// </summary>
        public enum ENodeOperation
        {
            ENO_UNKNOWN,
            ENO_AND,
            ENO_OR
        }

        public QueryJsonElement Target { get; set; }

        /// <summary>
        /// The combining constructor never sets ColumnOperation, so such a node keeps the default
        /// EOT_UNKNOWN and counts as an inner node.
        /// </summary>
        public bool IsLeaf { get { return ColumnOperation != EColumnOperation.EOT_UNKNOWN; } }
        public ENodeOperation NodeOperation { get; set; }
        public List<WhereNode> ChildrenNodes { get; set; }

        public WhereNode(ENodeOperation i_eno, params WhereNode[] i_pwn)
        {
            EQCaseSensitiveSupport = true;  //default case sensitive.
            // Children keep their argument order; leaves built through init never get a list, so
            // their ChildrenNodes is null.
            if (ChildrenNodes == null) { ChildrenNodes = new List<WhereNode>(); }
            ChildrenNodes.AddRange(i_pwn);
            NodeOperation = i_eno;
        }

        public EColumnOperation ColumnOperation { get; set; }
        public string Column { get; set; }
        public List<object> ColumnParameters { get; set; }

        /// <summary>
        /// For single where string building(no selectjoin),store default table name.
        /// </summary>
        internal string DefaultTableAlias { get; set; }

        /// <summary>
        /// A leaf tied to a QueryJsonElement uses that element's alias; any other node falls back
        /// to the alias set by RecursiveSelectAlias.
        /// </summary>
        internal string GetTableAlias => Target != null ? Target.tablealias : DefaultTableAlias;

        public bool EQCaseSensitiveSupport { get; set; }

        /// <summary>
        /// Example: x =&gt; x.Age &gt; 18 &amp;&amp; x.Active gives an AND node whose leaves are
        /// Age GT 18 and Active EQ true, each with typeof(T) as TableType. The caller-info
        /// parameters are not forwarded, so _recursive's error messages name GenNode as the caller.
        /// </summary>
        public static WhereNode GenNode<T>(Expression<Func<T, object>> exp,
                [CallerMemberName] string i_sMemberName = "",
                [CallerFilePath] string i_sSourcePath = "",
                [CallerLineNumber] int i_nCodeLine = 0) where T : EntityBase
        {
            ParameterExpression pe = exp.Parameters[0];
            return _recursive(exp.Body, typeof(T), pe.Name).WhereNode;
        }

        /// <summary>
        /// Result of one recursive step: a column name when a parameter member was read, a value
        /// when something was evaluated, and a node when a condition was formed.
        /// </summary>
        private class WhereNodeEx
        {
            public string MemberName { set; get; }

            public object ValueObject { set; get; }

            public WhereNode WhereNode { set; get; }
        }

        /// <summary>
        /// Comparison kinds only pick an operator inside the switch and are finished after it;
        /// every other handled kind sets the result directly, and unhandled kinds throw.
        /// </summary>
        private static WhereNodeEx _recursive(Expression i_be, Type i_tType, string i_sParameterName,
                [CallerMemberName] string i_sMemberName = "",
                [CallerFilePath] string i_sSourcePath = "",
                [CallerLineNumber] int i_nCodeLine = 0)
        {
            WhereNodeEx rWhereNode = null;
            WhereNode.EColumnOperation eco = WhereNode.EColumnOperation.EOT_UNKNOWN;

            switch (i_be.NodeType)
            {
                case ExpressionType.MemberAccess:
                    // Only members read straight off the lambda parameter count as columns; any
                    // other member access, such as a captured local variable, is evaluated as a
                    // value.
                    if (((MemberExpression)i_be).Expression.NodeType == ExpressionType.Parameter)
                    {
                        string sMemberName = ((MemberExpression)i_be).Member.Name;
                        //a bare bool member is a condition by itself: member = true
                        rWhereNode = new WhereNodeEx()
                        {
                            MemberName = sMemberName,
                            WhereNode = i_be.Type == typeof(bool) ? new WhereNode(sMemberName, WhereNode.EColumnOperation.EOT_EQ, i_tType, true) : null
                        };
                    }
                    else
                    {
                        // The value is computed while the tree is built, so the leaf keeps the
                        // value as it was then, not a live reference.
                        rWhereNode = new WhereNodeEx() { ValueObject = Expression.Lambda(i_be).Compile().DynamicInvoke() };
                    }
                    break;
                case ExpressionType.Constant:
                    rWhereNode = new WhereNodeEx() { ValueObject = ((ConstantExpression)i_be).Value };
                    break;
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                    List<WhereNode> lstWhereNode = new List<WhereNode>();
                    BinaryExpression beEx = ((BinaryExpression)i_be);
                    // Nested && and || keep their shape: a && b || c gives OR(AND(a, b), c).
                    lstWhereNode.Add(_recursive(beEx.Left, i_tType, i_sParameterName).WhereNode);
                    lstWhereNode.Add(_recursive(beEx.Right, i_tType, i_sParameterName).WhereNode);
                    rWhereNode = new WhereNodeEx()
                    {
                        WhereNode = new WhereNode(
                            i_be.NodeType == ExpressionType.AndAlso ? WhereNode.ENodeOperation.ENO_AND : WhereNode.ENodeOperation.ENO_OR,
                            lstWhereNode.ToArray())
                    };
                    break;
                case ExpressionType.Convert:
                    if (i_be is UnaryExpression)
                    {
                        // Strips conversions such as the boxing to object around the whole body,
                        // so the inner expression decides the result.
                        rWhereNode = _recursive(((UnaryExpression)i_be).Operand, i_tType, i_sParameterName);
                    }
                    else
                    {
                        throw new NotImplementedException(
                        String.Format("{0}(line:{1}) Caller:{2}", i_sSourcePath, i_nCodeLine, i_sMemberName));
                    }
                    break;
                // Comparisons leave rWhereNode null, which sends them to the leaf-building step
                // after the switch.
                case ExpressionType.Equal: eco = WhereNode.EColumnOperation.EOT_EQ; break;
                case ExpressionType.NotEqual: eco = WhereNode.EColumnOperation.EOT_NEQ; break;
                case ExpressionType.GreaterThan: eco = WhereNode.EColumnOperation.EOT_GT; break;
                case ExpressionType.GreaterThanOrEqual: eco = WhereNode.EColumnOperation.EOT_GTEQ; break;
                case ExpressionType.LessThan: eco = WhereNode.EColumnOperation.EOT_LT; break;
                case ExpressionType.LessThanOrEqual: eco = WhereNode.EColumnOperation.EOT_LTEQ; break;
                case ExpressionType.Call:
                    // Method calls are run once here and used as values, so
                    // DateTime.Now.AddDays(-1) becomes a fixed parameter.
                    rWhereNode = new WhereNodeEx() { ValueObject = Expression.Lambda(i_be).Compile().DynamicInvoke() };
                    break;
                default:
                    throw new NotImplementedException(
                        String.Format("{0}(line:{1}) Caller:{2}", i_sSourcePath, i_nCodeLine, i_sMemberName));
            }

            if (rWhereNode == null)
            {
                BinaryExpression beEx = (BinaryExpression)i_be;
                WhereNodeEx wneRight = _recursive(beEx.Right, i_tType, i_sParameterName);
                WhereNodeEx wneLeft = _recursive(beEx.Left, i_tType, i_sParameterName);

                // The column comes from whichever side read a parameter member, the right side
                // first; the value likewise comes from whichever side produced one, so x.Name ==
                // null stores a null parameter.
                string sColumnName = wneRight.MemberName ?? wneLeft.MemberName;
                object ocColumnValue = wneRight.ValueObject ?? wneLeft.ValueObject;
                // Example: 18 < x.Age yields column Age, value 18 and EOT_LT turned into EOT_GT,
                // the same leaf as x.Age > 18; EQ and NEQ stay unchanged.
                if (wneLeft.MemberName == null)
                {
                    //value on the left: turn the operator so it reads column, operator, value
                    eco = eco switch
                    {
                        WhereNode.EColumnOperation.EOT_LT => WhereNode.EColumnOperation.EOT_GT,
                        WhereNode.EColumnOperation.EOT_LTEQ => WhereNode.EColumnOperation.EOT_GTEQ,
                        WhereNode.EColumnOperation.EOT_GT => WhereNode.EColumnOperation.EOT_LT,
                        WhereNode.EColumnOperation.EOT_GTEQ => WhereNode.EColumnOperation.EOT_LTEQ,
                        _ => eco
                    };
                }

                // The lambda's entity type becomes the leaf's TableType, which GetQueryType and
                // GetFirstTableType read later.
                rWhereNode = new WhereNodeEx() { WhereNode = new WhereNode(sColumnName, eco, i_tType, ocColumnValue) };
            }

            return rWhereNode;
        }

        /// <summary>
        /// Shared by both leaf constructors; each leaf gets its own parameter list holding the
        /// values in argument order.
        /// </summary>
        protected void init(QueryJsonElement i_qjeTarget,string i_sColumnName, WhereNode.EColumnOperation i_eco, Type i_t, params object[] i_po)
        {
            Target = i_qjeTarget;
            EQCaseSensitiveSupport = true;  //default case sensitive.
            Column = i_sColumnName;
            ColumnOperation = i_eco;
            ColumnParameters = new List<object>();
            ColumnParameters.AddRange(i_po);
            TableType = i_t;
        }

        public WhereNode(string i_sColumnName, WhereNode.EColumnOperation i_eco, Type i_t, params object[] i_po)
        {
            init(null,i_sColumnName, i_eco, i_t, i_po);
        }

        public WhereNode(QueryJsonElement i_qjeTarget, string i_sColumnName, WhereNode.EColumnOperation i_eco, Type i_t, params object[] i_po)
        {
            init(i_qjeTarget, i_sColumnName, i_eco, i_t, i_po);
        }

        /// <summary>
        /// Gives this node and every descendant the same alias, which GetTableAlias uses for leaves
        /// without a Target; the recursion ends at leaves, whose ChildrenNodes is null.
        /// </summary>
        public void RecursiveSelectAlias(string i_sAlias)
        {
            DefaultTableAlias = i_sAlias;
            if (ChildrenNodes != null)
            {
                foreach (WhereNode wn in ChildrenNodes)
                {
                    wn.RecursiveSelectAlias(i_sAlias);
                }
            }
        }

        public Type TableType { set; get; }

        /// <summary>
        /// Follows only the first child at each level, so it returns the type of the leftmost typed
        /// node and, unlike GetQueryType, never tries later children.
        /// </summary>
        internal Type GetFirstTableType()
        {
            WhereNode wnChild = this;
            Type rType;
            while (true)
            {
                rType = wnChild.TableType;
                if (rType != null) break;
                wnChild = wnChild.ChildrenNodes[0];
            }
            return rType;
        }

        internal WhereNode ParentNode { set; get; }

        /// <summary>
        /// internal func for recursive genereted command
        /// </summary>
        /// <returns></returns>
        public Type GetQueryType()
        {
            // Depth-first search over the children in order that returns the first TableType
            // found; e.g. for AND(OR(a, b), c) it checks the OR node, then a, and stops there if a
            // has a type.
            Type ttRuleType = null;
            if (TableType != null)
            {
                ttRuleType = TableType;
            }
            else
            {
                foreach (WhereNode wnChild in ChildrenNodes)
                {
                    ttRuleType = wnChild.GetQueryType();
                    if (ttRuleType != null) break;
                }
            }

            return ttRuleType;
        }
    }
}
