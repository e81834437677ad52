/*
 * Gathers the pieces of one SELECT while its tokens are read, then turns them into a select
 * Command. The reader moves the clause status with SetStatus and fills DataToken, Columns and
 * Tables. Each status change, or a call to Complete, saves the current ON, WHERE, GROUP or ORDER
 * tokens and starts a fresh buffer. GenerateCommand parses the saved ON and WHERE tokens into
 * WhereNode trees by recursive descent and splits GROUP and ORDER into terms. It puts all but the
 * ON trees on the first table block and passes the blocks to the command-making delegate; a parse
 * failure throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LogisticsUtil;
using TSQL.Tokens;

namespace PELTAVIK.COM.ArsenalDB.SQL
{
    /// <summary>
    /// One SELECT, filled token by token by handleSelectStatement.
    /// </summary>
    public class SelectInfo
    {
        public enum EStatus
        {
            ES_UNKNOWN,
            ES_SELECT,
            ES_FROM,
            ES_JOIN,
            ES_ON,
            ES_WHERE,
            ES_GROUP,
            ES_ORDER
        }

        /// <summary>
        /// Comparisons of a column against a named parameter, keyed by operator text; both
        /// "&lt;&gt;" and "!=" give EOT_NEQ.
        /// </summary>
        private static readonly Dictionary<string, WhereNode.EColumnOperation> _valueOperations = new Dictionary<string, WhereNode.EColumnOperation>
        {
            { "=", WhereNode.EColumnOperation.EOT_EQ },
            { "<", WhereNode.EColumnOperation.EOT_LT },
            { "<=", WhereNode.EColumnOperation.EOT_LTEQ },
            { ">", WhereNode.EColumnOperation.EOT_GT },
            { ">=", WhereNode.EColumnOperation.EOT_GTEQ },
            { "<>", WhereNode.EColumnOperation.EOT_NEQ },
            { "!=", WhereNode.EColumnOperation.EOT_NEQ }
        };

        /// <summary>
        /// Comparisons of a column against another column. There is no inequality entry, so "a.x
        /// &lt;&gt; b.y" reaches the final throw in _parseFactor.
        /// </summary>
        private static readonly Dictionary<string, WhereNode.EColumnOperation> _columnOperations = new Dictionary<string, WhereNode.EColumnOperation>
        {
            { "=", WhereNode.EColumnOperation.EOT_COLUMNEQ },
            { "<", WhereNode.EColumnOperation.EOT_COLUMNLT },
            { "<=", WhereNode.EColumnOperation.EOT_COLUMNLTEQ },
            { ">", WhereNode.EColumnOperation.EOT_COLUMNGT },
            { ">=", WhereNode.EColumnOperation.EOT_COLUMNGTEQ }
        };

        private readonly Dictionary<string, object> _namedParameters;
        private readonly ASQLTemplate.DE_MakeSelectJoinByBlocks _commandMaker;

        /// <summary>
        /// The ON clause of each joined table.
        /// </summary>
        private readonly Dictionary<QueryJsonElement, List<TSQLTokenEx>> _onTokens;
        /// <summary>
        /// Each of these three stays null until its clause is completed. A null WHERE gives null
        /// wherecols, and a null GROUP or ORDER gives a null list.
        /// </summary>
        private List<TSQLTokenEx> _whereTokens;
        private List<TSQLTokenEx> _groupTokens;
        private List<TSQLTokenEx> _orderTokens;

        public SelectInfo(Dictionary<string, object> i_dicNamedParameters, ASQLTemplate.DE_MakeSelectJoinByBlocks i_deCommandMaker)
        {
            _namedParameters = i_dicNamedParameters;
            _commandMaker = i_deCommandMaker;
            _onTokens = new Dictionary<QueryJsonElement, List<TSQLTokenEx>>();
            Status = EStatus.ES_UNKNOWN;
            Data = new StringBuilder();
            DataToken = new List<TSQLTokenEx>();
            Columns = new List<TSQLTokenEx>();
            Tables = new List<QueryJsonElement>();
        }

        public EStatus Status { get; private set; }

        /// <summary>
        /// The text of the clause being read.
        /// </summary>
        public StringBuilder Data { get; private set; }

        /// <summary>
        /// The tokens of the clause being read.
        /// </summary>
        public List<TSQLTokenEx> DataToken { get; private set; }
        public List<TSQLTokenEx> Columns { get; private set; }
        public List<QueryJsonElement> Tables { get; private set; }

        /// <summary>
        /// A new status ends the clause being read; the same status changes nothing.
        /// </summary>
        public void SetStatus(EStatus i_eStatus)
        {
            if (i_eStatus == Status) return;

            // Completing first files the buffered tokens under the old status before it changes.
            Complete();
            Status = i_eStatus;
        }

        /// <summary>
        /// Ends the clause being read: ON, WHERE, GROUP and ORDER keep their tokens.
        /// </summary>
        public void Complete()
        {
            switch (Status)
            {
                case EStatus.ES_ON:
                    // Keyed by the last table added, so the reader must add a JOIN's table before
                    // its ON tokens. A second ON for the same table replaces the first.
                    _onTokens[Tables[Tables.Count - 1]] = DataToken;
                    break;
                case EStatus.ES_WHERE:
                    _whereTokens = DataToken;
                    break;
                case EStatus.ES_GROUP:
                    _groupTokens = DataToken;
                    break;
                case EStatus.ES_ORDER:
                    _orderTokens = DataToken;
                    break;
            }
            // Fresh buffers are made rather than cleared, because the lists just saved above must
            // keep their tokens.
            Data = new StringBuilder();
            DataToken = new List<TSQLTokenEx>();
        }

        public string GenerateCommand(out Command o_cSelect)
        {
            QueryJsonElementCollection qjelBlocks = new QueryJsonElementCollection();
            foreach (QueryJsonElement qje in Tables)
            {
                if (qje.nestTableCommand != null)
                {
                    // A nested block takes the full name of its nested command's target table;
                    // this runs before any condition is parsed, so _parseFactor can find its type.
                    qje.table = ((TableInfo)qje.nestTableCommand._dbiRunning).TargetTable.FullName;
                }
                qjelBlocks.Add(qje);
            }

            foreach (KeyValuePair<QueryJsonElement, List<TSQLTokenEx>> kv in _onTokens)
            {
                // ON conditions are parsed only after all tables are known, so an alias in an ON
                // clause can name any block.
                kv.Key.oncols = _parseCondition(kv.Value);
            }

            // Only the first block gets the select list, WHERE, GROUP and ORDER. With no tables,
            // the delegate gets an empty collection.
            if (Tables.Count > 0)
            {
                QueryJsonElement qjeMain = Tables[0];
                qjeMain.selectcols = Columns.Select(f => f.RealTerm).ToList();
                qjeMain.wherecols = _whereTokens == null ? null : _parseCondition(_whereTokens);
                qjeMain.groupcols = _splitTerms(_groupTokens);
                qjeMain.ordercols = _splitTerms(_orderTokens);
            }

            return _commandMaker(qjelBlocks, out o_cSelect);
        }

        private WhereNode _parseCondition(List<TSQLTokenEx> i_lstToken)
        {
            int nPos = 0;
            WhereNode wn = _parseNode(i_lstToken, ref nPos, true);
            // Tokens left over after a full parse throw with the first leftover, so "a = @x )"
            // fails on ")". An empty list fails earlier in _take with "end of condition".
            if (nPos != i_lstToken.Count)
            {
                throw new ArgumentException("NO HANDLE " + i_lstToken[nPos].OriginToken.Text);
            }
            return wn;
        }

        /// <summary>
        /// OR of AND nodes, AND of leaves or groups in parentheses; one child stands alone.
        /// </summary>
        private WhereNode _parseNode(List<TSQLTokenEx> i_lstToken, ref int io_nPos, bool i_bOr)
        {
            // OR binds looser than AND, so "a = @x OR b = @y AND c = @z" gives OR(a, AND(b, c)).
            string sJoin = i_bOr ? "OR" : "AND";
            List<WhereNode> lstChild = new List<WhereNode>();
            while (true)
            {
                lstChild.Add(i_bOr ? _parseNode(i_lstToken, ref io_nPos, false) : _parseFactor(i_lstToken, ref io_nPos));
                // Keywords are compared after ToUpper, so "or" and "And" join children too.
                if (io_nPos >= i_lstToken.Count || i_lstToken[io_nPos].OriginToken.Text.ToUpper() != sJoin) break;
                io_nPos++;
            }

            // A single child is returned as is, so no one-child AND or OR node is built.
            if (lstChild.Count == 1) return lstChild[0];

            return new WhereNode(i_bOr ? WhereNode.ENodeOperation.ENO_OR : WhereNode.ENodeOperation.ENO_AND, lstChild.ToArray());
        }

        private WhereNode _parseFactor(List<TSQLTokenEx> i_lstToken, ref int io_nPos)
        {
            TSQLTokenEx tkColumn = _take(i_lstToken, ref io_nPos);
            // An opening parenthesis starts a full OR-level parse, which must end on ")".
            if (tkColumn.OriginToken.Text == "(")
            {
                WhereNode wn = _parseNode(i_lstToken, ref io_nPos, true);
                if (_take(i_lstToken, ref io_nPos).OriginToken.Text != ")") throw new ArgumentException("NO HANDLE (");
                return wn;
            }
            // The left side must be an identifier: "1 = a.x" throws here.
            if (tkColumn.OriginToken.Type != TSQLTokenType.Identifier) throw new ArgumentException("NO HANDLE " + tkColumn.OriginToken.Text);

            string sColumn;
            QueryJsonElement qje = _findBlock(tkColumn.RealTerm, out sColumn);
            // Gives null when no loaded type matches the block's table name, and that null is
            // passed on to WhereNode.
            Type tTable = ClassHelper.GetTypeByFullNameEndWithTerm(qje.table);
            TSQLTokenEx tkOperator = _take(i_lstToken, ref io_nPos);
            TSQLTokenEx tkValue = _take(i_lstToken, ref io_nPos);
            string sOperator = tkOperator.OriginToken.Text.ToUpper();

            // Each IN item must be a known parameter; literals throw. With the sample, "c.id IN
            // (@a, @b)" gives the values "1" and "2".
            if (sOperator == "IN" && tkValue.OriginToken.Text == "(")
            {
                List<object> lstParameter = new List<object>();
                TSQLTokenEx tkNext;
                do
                {
                    lstParameter.Add(_variableValue(_take(i_lstToken, ref io_nPos)));
                    tkNext = _take(i_lstToken, ref io_nPos);
                }
                while (tkNext.OriginToken.Text == ",");
                if (tkNext.OriginToken.Text != ")") throw new ArgumentException("NO HANDLE " + tkNext.OriginToken.Text);

                return new WhereNode(qje, sColumn, WhereNode.EColumnOperation.EOT_IN, tTable, lstParameter.ToArray());
            }
            // A column compared with a parameter, such as "o.total > @min". A numeric literal such
            // as "o.total > 100" falls through and throws below.
            if (tkOperator.OriginToken.Type == TSQLTokenType.Operator && tkValue.OriginToken.Type == TSQLTokenType.Variable && _valueOperations.ContainsKey(sOperator))
            {
                return new WhereNode(qje, sColumn, _valueOperations[sOperator], tTable, _variableValue(tkValue));
            }
            // A column compared with a column, such as "o.cid = c.id" in ON, gives EOT_COLUMNEQ
            // with "c.id" as its parameter.
            if (tkOperator.OriginToken.Type == TSQLTokenType.Operator && tkValue.OriginToken.Type == TSQLTokenType.Identifier && _columnOperations.ContainsKey(sOperator))
            {
                return new WhereNode(qje, sColumn, _columnOperations[sOperator], tTable, tkValue.RealTerm);
            }
            throw new ArgumentException("NO HANDLE " + sOperator + " " + tkValue.OriginToken.Text);
        }

        private static TSQLTokenEx _take(List<TSQLTokenEx> i_lstToken, ref int io_nPos)
        {
            // Running past the end throws an ArgumentException instead of an index error.
            if (io_nPos >= i_lstToken.Count) throw new ArgumentException("NO HANDLE end of condition");

            return i_lstToken[io_nPos++];
        }

        private object _variableValue(TSQLTokenEx i_tkVariable)
        {
            string sName = i_tkVariable.OriginToken.Text;
            if (i_tkVariable.OriginToken.Type != TSQLTokenType.Variable || _namedParameters == null || !_namedParameters.ContainsKey(sName))
            {
                throw new ArgumentException("NO HANDLE parameter " + sName);
            }
            return _namedParameters[sName];
        }

        /// <summary>
        /// The block whose alias (or table) is the term's prefix, the first block for no prefix.
        /// </summary>
        private QueryJsonElement _findBlock(string i_sTerm, out string o_sColumn)
        {
            // The last dot splits the term, so "o.total" gives prefix "o" and column "total". A
            // term with no dot refers to the first block, so at least one table is required.
            int nDot = i_sTerm.LastIndexOf('.');
            o_sColumn = i_sTerm.Substring(nDot + 1);
            if (nDot < 0) return Tables[0];

            string sPrefix = i_sTerm.Substring(0, nDot);
            // A block matches by alias, or by table only when it has no alias; if aliases repeat,
            // the first match wins.
            QueryJsonElement qje = Tables.Find(f => (f.tablealias ?? f.table) == sPrefix);
            if (qje == null) throw new ArgumentException("NO HANDLE alias " + sPrefix);

            return qje;
        }

        /// <summary>
        /// The terms of a GROUP or ORDER clause, split at commas.
        /// </summary>
        private static List<string> _splitTerms(List<TSQLTokenEx> i_lstToken)
        {
            // Null means the clause was absent, which differs from an empty clause: an empty token
            // list gives one empty term.
            if (i_lstToken == null) return null;

            List<string> lstTerm = new List<string>();
            StringBuilder sbTerm = new StringBuilder();
            foreach (TSQLTokenEx tk in i_lstToken)
            {
                if (tk.OriginToken.Text == ",")
                {
                    lstTerm.Add(sbTerm.ToString());
                    sbTerm.Clear();
                }
                else
                {
                    // The tokens of one term are joined with single spaces, using RealTerm when
                    // set, so "o.id DESC" stays one term. A trailing comma adds an empty term.
                    sbTerm.Append(sbTerm.Length == 0 ? "" : " ").Append(tk.RealTerm ?? tk.OriginToken.Text);
                }
            }
            lstTerm.Add(sbTerm.ToString());
            return lstTerm;
        }
    }
}
