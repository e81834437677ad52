/*
 * Turns a single SQL Server SELECT template into a Command tree. GetCommand starts
 * recursiveHandleSelect at level 0. That method cuts each parenthesized UNION group and each
 * parenthesized sub-SELECT out of the text, builds their Commands by recursing one level deeper,
 * and puts a generated table name in their place. The rewritten text then goes to
 * handleSelectStatement, which tokenizes it, joins tokens into column and table terms, walks them
 * through SELECT, FROM, JOIN, ON, WHERE, GROUP and ORDER states into SelectInfo objects, and has
 * the first one build the Command. Generated names are resolved back to their Commands through a
 * per-level dictionary, and failures come back as an error string or, for token shapes that are
 * not handled, as an ArgumentException.
 */
using System;

using System.Text;
using System.Linq;
using log4net;
using LogisticsUtil;
using System.Collections.Generic;

using System.Text.RegularExpressions;
using TSQL;
using TSQL.Keywords;
using TSQL.Statements;
using TSQL.Tokens;
using TSQL.Symbols;

namespace PELTAVIK.COM.ArsenalDB.SQL
{
    /// <summary>
    /// Builds a Command from the template kept by the base class, using the inherited opt,
    /// NamedParameters, deCommandMaker, MapRealDBNameToVirtualDBName and the name formats.
    /// </summary>
    public class MSSQL_SQLTemplate : ASQLTemplate
    {
        /// <summary>
        /// Text with its parentheses balanced, so a match ends at the parenthesis that closes it.
        /// </summary>
        private const string BALANCED_PATTERN = @"(?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!))";
        /// <summary>
        /// Matches a parenthesized group whose body starts with a parenthesized SELECT, then UNION
        /// or UNION ALL, then another parenthesized SELECT, as in "((SELECT a FROM t) UNION ALL
        /// (SELECT a FROM u))"; further parts are covered by the trailing balanced text before the
        /// closing parenthesis.
        /// </summary>
        private readonly string UNION_PATTERN = @"\(\((\s)*SELECT" + BALANCED_PATTERN + @"\)(\s)*(UNION((\s)+ALL)?)(\s)*\((\s)*SELECT" + BALANCED_PATTERN + @"\)" + BALANCED_PATTERN + @"\)";
        /// <summary>
        /// Inside a union group, matches one "(SELECT ...)" part together with the UNION or UNION
        /// ALL after it; the lazy body stops at the first ")" followed by UNION, so the last part,
        /// which has no UNION after it, is not matched.
        /// </summary>
        private readonly string UNIONSELECT_PATTERN = @"\((\s)*SELECT(.)*?\)(\s)*(UNION((\s)+ALL)?)(\s)*";
        /// <summary>
        /// Matches a whole sub-SELECT from its opening parenthesis to the one that closes it, so
        /// "(SELECT a FROM (SELECT a FROM t))" is one match and the inner SELECT is left for the
        /// recursive call.
        /// </summary>
        private const string NESTSELECT_PATTERN = @"\((\s)*SELECT" + BALANCED_PATTERN + @"\)";
        private const string UNION_KEYWORD_PATTERN = @"(\s)*(UNION((\s)+ALL)?)(\s)*";

        /// <summary>
        /// Set by each handleSelectStatement call; nested calls finish first, so after GetCommand
        /// it holds the outermost rewritten query.
        /// </summary>
        public List<TSQLStatement> Statements { get; private set; }

        /// <summary>
        /// Applied to the compact token string, where each identifier is "i" and other tokens are
        /// their upper-cased text: up to two "i." qualifiers, then an identifier or "*", then
        /// optionally an alias as "i" or "ASi". "t.col AS c" compacts to "i.iASi" and "dbo.T x" to
        /// "i.ii".
        /// </summary>
        private const string ITEM_PATTERN = @"(i\.){0,2}(i|\*)(i|(ASi))?";
        /// <summary>
        /// Builds the Command for one SELECT whose sub-SELECTs and union groups were already
        /// replaced by names found in i_dicNestCmd. Returns null on success or an error code such
        /// as NO_SQL, ERROR_NUM_SQL or NOT_SUPPORT_ATION with the first word; token shapes it
        /// cannot place throw ArgumentException instead.
        /// </summary>
        protected string handleSelectStatement(string i_sOrigin, out Command o_siOutput, Dictionary<string, Command> i_dicNestCmd)
        {
            string errMsg = null;
            Command cmdRlt = null;

            #region part 1 - parse sql
            
            // The result must hold exactly one statement; text with two statements yields
            // ERROR_NUM_SQL.
            Statements = TSQLStatementReader.ParseStatements(i_sOrigin, false, false);
            QueryJsonElementCollection pool = new QueryJsonElementCollection();
            if (Statements == null)
            {
                errMsg = "NO_SQL";
            }
            else if (Statements.Count != 1)
            {
                errMsg = "ERROR_NUM_SQL";
            }
            else
            {
                TSQLStatement stmt0 = Statements[0];
                var tokens = stmt0.Tokens;
                // Only SELECT is accepted; a statement starting with UPDATE returns
                // "NOT_SUPPORT_ATION: UPDATE".
                if (tokens[0].Text.ToUpper() != "SELECT") errMsg = "NOT_SUPPORT_ATION: "+stmt0.Tokens[0].Text;
                else
                {
                    #region part 2:
                    List<TSQLTokenEx> sTokens = new List<TSQLTokenEx>();

                    // sbComp gets one compact symbol per token and LogicIndex records where each
                    // token starts in it; for "SELECT t.a FROM t" the string is "SELECTi.iFROMi",
                    // with t at 6, "." at 7, a at 8 and FROM at 9.
                    StringBuilder sbComp = new StringBuilder();
                    for (int i = 0; i < tokens.Count; i++)
                    {
                        var nTempLength = sbComp.Length;
                        var item = tokens[i];
                        switch (item.Type)
                        {
                            case TSQLTokenType.Identifier:
                                sbComp.Append("i");
                                break;
                            case TSQLTokenType.Variable:
                                sbComp.Append("v");
                                break;
                            default:
                                sbComp.Append(item.Text.ToUpper());
                                break;
                        }
                        sTokens.Add(new TSQLTokenEx() { OriginToken = item, LogicIndex = nTempLength });
                    }
                    // Each match is one term, such as a qualified column with its alias.
                    Regex regex = new Regex(ITEM_PATTERN, opt);
                    foreach (Match match in regex.Matches(sbComp.ToString()))
                    {
                        var sb = new StringBuilder();
                        var sbToken = new List<TSQLTokenEx>();
                        // Walks the match by compact position: a keyword such as AS spans its full
                        // text and is re-spaced, every other token spans one symbol, so "i.iASi"
                        // is rebuilt as "t.a AS c".
                        for (int nIdx = 0; nIdx < match.Length; )
                        {
                            // Each position reached here begins a token, because the step taken
                            // past a token equals the length of its compact symbol.
                            var curSearch = sTokens.Find(f => f.LogicIndex == nIdx + match.Index);
                            if (curSearch.OriginToken.Type == TSQLTokenType.Keyword)
                            {
                                sb.Append(" " + curSearch.OriginToken.Text + " ");
                                nIdx += curSearch.OriginToken.Text.Length;
                            }
                            else
                            {
                                sb.Append(curSearch.OriginToken.Text);
                                nIdx++;
                            }
                            // Marks every token of the term with the term's start so the filter
                            // below can drop all but the first.
                            curSearch.TermStartLogicIndex = match.Index;
                            sbToken.Add(curSearch);
                        }
                        // The first token carries the whole term: its rebuilt text in RealTerm,
                        // the compact form in MatchTerm and the member tokens in TermRelated.
                        var curToken = sTokens.Find(f => f.LogicIndex == match.Index);
                        curToken.RealTerm = sb.ToString();
                        curToken.MatchTerm = match.Value;
                        curToken.TermRelated = sbToken;
                    }

                    // Keeps tokens still at -1, which belong to no term, plus the first token of
                    // each term, so "t.a AS c" is handled once, as an identifier carrying the full
                    // term.
                    sTokens = sTokens.Where(f => f.TermStartLogicIndex == -1 || (f.TermStartLogicIndex != -1 && f.LogicIndex == f.TermStartLogicIndex)).ToList();

                    List<SelectInfo> listSelectInfo = new List<SelectInfo>();

                    QueryJsonElement curTable = null;
                    for (int i = 0, iMax = sTokens.Count; i < iMax && errMsg == null; i++)
                    {
                        var token = sTokens[i];

                        // The most recent SELECT owns each token; since the first token is SELECT,
                        // every later token finds one.
                        SelectInfo curSelectInfo = listSelectInfo.Count == 0 ? null : listSelectInfo[listSelectInfo.Count - 1];
                        switch (token.OriginToken.Type)
                        {
                            case TSQLTokenType.Keyword:
                                var strKeyword = token.OriginToken.Text.ToUpper();
                                switch (strKeyword)
                                {
                                    // BY adds nothing, so ORDER BY and GROUP BY leave only the
                                    // state change made by ORDER or GROUP.
                                    case "BY":
                                        // ORDER BY GROUP BY
                                        break;
                                    // Each SELECT starts a new SelectInfo with the named
                                    // parameters and command maker; only the first one builds the
                                    // Command at the end.
                                    case "SELECT":
                                        {
                                            curSelectInfo = new SelectInfo(NamedParameters, deCommandMaker);
                                            curSelectInfo.SetStatus(SelectInfo.EStatus.ES_SELECT);
                                            listSelectInfo.Add(curSelectInfo);
                                        }
                                        break;
                                    case "FROM":
                                        {
                                            if (curSelectInfo != null)
                                                curSelectInfo.SetStatus(SelectInfo.EStatus.ES_FROM);
                                        }
                                        break;
                                    // LEFT, RIGHT and JOIN each set the join state and add their
                                    // word to Data, so "LEFT JOIN" builds up as "LEFT JOIN "
                                    // before the table term arrives.
                                    case "LEFT":
                                    case "RIGHT":
                                    case "JOIN":
                                        {
                                            if (curSelectInfo != null)
                                            {
                                                curSelectInfo.SetStatus(SelectInfo.EStatus.ES_JOIN);
                                                curSelectInfo.Data.Append(token.OriginToken.Text + " ");
                                                curSelectInfo.DataToken.Add(token);
                                            }
                                            //possible JOIN statement
                                        }
                                        break;
                                    case "ON":
                                        {
                                            if (curSelectInfo != null)
                                                curSelectInfo.SetStatus(SelectInfo.EStatus.ES_ON);
                                        }
                                        break;
                                    case "WHERE":
                                        {
                                            if (curSelectInfo != null)
                                                curSelectInfo.SetStatus(SelectInfo.EStatus.ES_WHERE);
                                        }
                                        break;
                                    case "ORDER":
                                        {
                                            if (curSelectInfo != null)
                                                curSelectInfo.SetStatus(SelectInfo.EStatus.ES_ORDER);
                                        }
                                        break;
                                    case "GROUP":
                                        {
                                            if (curSelectInfo != null)
                                                curSelectInfo.SetStatus(SelectInfo.EStatus.ES_GROUP);
                                        }
                                        break;
                                    // These keywords stay in both Data and DataToken as part of
                                    // conditions and sort orders.
                                    case "IN":
                                    case "AND":
                                    case "OR":
                                    case "ASC":
                                    case "DESC":
                                        {
                                            //keyword of select statement
                                            if (curSelectInfo != null)
                                            {
                                                curSelectInfo.Data.Append(token.OriginToken.Text + " ");
                                                curSelectInfo.DataToken.Add(token);
                                            }
                                        }
                                        break;
                                    // Other keywords go into the Data text only, not into
                                    // DataToken.
                                    default:
                                        {
                                            if (curSelectInfo != null)
                                            { 
                                                curSelectInfo.Data.Append(token.OriginToken.Text + " ");
                                            }
                                        }
                                        break;  

                                }
                                break;
                            case TSQLTokenType.Character:
                                switch (token.OriginToken.Text)
                                {
                                    // Only parentheses, dots and commas are kept; any other
                                    // character token throws.
                                    case "(":
                                    case ")":
                                    case ".":
                                    case ",":
                                        {
                                            //Meaningful character
                                            if (curSelectInfo != null)
                                            {
                                                curSelectInfo.DataToken.Add(token);
                                                curSelectInfo.Data.Append(token.OriginToken.Text + " ");
                                            }
                                        }
                                        break;
                                    default:
                                        throw new ArgumentException("NO HANDLE Character");
                                }
                                break;
                            case TSQLTokenType.Identifier:
                                if (curSelectInfo == null) throw new ArgumentException("NO HANDLE Identifier null");
                                switch (curSelectInfo.Status)
                                {
                                    // In the select list each identifier term is one column, added
                                    // with its rebuilt text such as "t.a AS c".
                                    case SelectInfo.EStatus.ES_SELECT:
                                        {
                                            curSelectInfo.Columns.Add(token);
                                            curSelectInfo.DataToken.Add(token);
                                            curSelectInfo.Data.Append(token.RealTerm);
                                        }
                                        break;
                                    case SelectInfo.EStatus.ES_FROM:
                                    case SelectInfo.EStatus.ES_JOIN:
                                        {
                                            // Each table term takes a new element from this call's
                                            // pool.
                                            curTable = pool.GetInst();

                                            // Only a name alone ("i"), a name with an alias ("ii")
                                            // or two qualifiers, a name and an alias ("i.i.ii")
                                            // are accepted; another shape such as "i.ii" throws.
                                            switch (token.MatchTerm)
                                            {
                                                case "i":
                                                case "ii":
                                                case "i.i.ii":
                                                    {
                                                        //TableName
                                                        string strTableAlias = token.GetTableAlias;
                                                        if (strTableAlias != null)
                                                            curTable.tablealias = strTableAlias;
                                                        string strTableName = token.GetNestTableName;
                                                        if (strTableName != null)
                                                        {
                                                            // A generated name stands for a sub-SELECT or union
                                                            // group cut out at this level, and its Command comes
                                                            // from i_dicNestCmd; a name not in the dictionary
                                                            // makes the indexer throw KeyNotFoundException.
                                                            curTable.nestTableCommand = i_dicNestCmd[strTableName];
                                                        }
                                                        else
                                                        {
                                                            string[] arrTableName = token.GetTableFullName.Split('.', StringSplitOptions.RemoveEmptyEntries);
                                                            // When the first name segment is a mapped real
                                                            // database name, it is swapped for its virtual name
                                                            // and joined with the second segment, so
                                                            // "Sales.Orders" with Sales mapped to V1 becomes
                                                            // "V1.Orders"; otherwise the full name is kept.
                                                            if (MapRealDBNameToVirtualDBName != null && MapRealDBNameToVirtualDBName.ContainsKey(arrTableName[0]))
                                                            {
                                                                curTable.table = MapRealDBNameToVirtualDBName[arrTableName[0]] + "." + arrTableName[1];
                                                            }
                                                            else
                                                            {
                                                                curTable.table = token.GetTableFullName;
                                                            }
                                                        }

                                                        // Data, trimmed and upper-cased, must read exactly
                                                        // LEFT JOIN, RIGHT JOIN, JOIN or nothing; the join
                                                        // cases record the type and fall into the empty
                                                        // case, which adds the table, and any other text
                                                        // throws.
                                                        switch (curSelectInfo.Data.ToString().Trim().ToUpper())
                                                        {
                                                            //Add Table Into
                                                            case "LEFT JOIN":
                                                                curTable.jointype = "LEFT JOIN";
                                                                goto case "";
                                                            case "RIGHT JOIN":
                                                                curTable.jointype = "RIGHT JOIN";
                                                                goto case "";
                                                            case "JOIN":
                                                                curTable.jointype = "JOIN";
                                                                goto case "";
                                                            case "":
                                                                curSelectInfo.Tables.Add(curTable);
                                                                curSelectInfo.DataToken.Add(token);
                                                                curSelectInfo.Data.Append(token.RealTerm);
                                                                break;
                                                            default:
                                                                throw new ArgumentException("NO HANDLE JOIN");
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    throw new ArgumentException("NO HANDLE Character");
                                            }
                                        }
                                        break;
                                    case SelectInfo.EStatus.ES_ON:
                                    case SelectInfo.EStatus.ES_WHERE:
                                    case SelectInfo.EStatus.ES_GROUP:
                                    case SelectInfo.EStatus.ES_ORDER:
                                        {
                                            // In the ON, WHERE, GROUP and ORDER states identifiers
                                            // are copied as text with a trailing space.
                                            curSelectInfo.Data.Append(token.RealTerm + " ");
                                            curSelectInfo.DataToken.Add(token);
                                        }
                                        break;
                                    default:
                                        throw new ArgumentException("NO HANDLE STATUS");
                                }
                                break;
                            case TSQLTokenType.Operator:
                                if (curSelectInfo == null) throw new ArgumentException("NO HANDLE Operator null");
                                // In the select list an operator term such as a bare "*" counts as
                                // a column; elsewhere its raw text joins the clause.
                                if (curSelectInfo.Status == SelectInfo.EStatus.ES_SELECT)
                                {
                                    curSelectInfo.Columns.Add(token);
                                    curSelectInfo.DataToken.Add(token);
                                    curSelectInfo.Data.Append(token.RealTerm);
                                }
                                else
                                {
                                    curSelectInfo.DataToken.Add(token);
                                    curSelectInfo.Data.Append(token.OriginToken.Text);
                                }
                                break;
                            // Variables such as @id are copied into the current clause as written;
                            // their compact "v" never starts a term.
                            case TSQLTokenType.Variable:
                                if(curSelectInfo!=null)
                                {
                                    curSelectInfo.DataToken.Add(token);
                                    curSelectInfo.Data.Append(token.OriginToken.Text);
                                }
                                break;
                            default:
                                // Any other token type throws.
                                throw new ArgumentException("NO HANDLE TYPE");
                        }
                    }
                    #endregion

                    // Every SelectInfo is completed before the first one builds the Command and
                    // reports its error, if any.
                    listSelectInfo.ForEach(f => f.Complete());
                    errMsg = listSelectInfo[0].GenerateCommand(out cmdRlt);

                }
            }
            #endregion

            o_siOutput = cmdRlt;
            return errMsg;
        }
        /// <summary>
        /// Export the result and map the nest sql template with nest command AKA select commnad result
        /// </summary>
        /// <param name="o_cOutput"></param>
        /// <returns></returns>
        public override string GetCommand(out Command o_cOutput)
        {
            // Starts from the template held by the base class at nesting level 0.
            return recursiveHandleSelect(this.SQLTemplate, out o_cOutput, 0);
        }

        /// <summary>
        /// Rewrites the SQL from the inside out: first union groups, then sub-SELECTs, each
        /// replaced by a generated name whose Command is built by a recursive call at i_nLevel + 1;
        /// the flattened text then goes to handleSelectStatement. The level is part of every
        /// generated name, so names from different depths differ. Returns the first error met.
        /// </summary>
        protected string recursiveHandleSelect(string i_sOrigin, out Command o_siOutput, int i_nLevel)
        {
            string errMsg = null;
            Command cmdRlt = null;

            Dictionary<string, Command> dicNestCmd = new Dictionary<string, Command>();
            Regex regex_nestSelect = new Regex(NESTSELECT_PATTERN, opt);
            //Make Union/ UNIONALL nest to single lines
            string sCurrentSQL = i_sOrigin;

            Regex regex_UNIONSelect = new Regex(UNION_PATTERN, opt);
            var union_Matches = regex_UNIONSelect.Matches(sCurrentSQL);

            // Matches are handled from last to first so replacing a later match does not shift the
            // index of an earlier one.
            for (int i = union_Matches.Count - 1; i >= 0 && errMsg == null; i--)
            {
                List<Command> listCmds = new List<Command>();
                string matchValueAll = union_Matches[i].Value;
                // NUIONTABLE_FORMAT is filled with the level and the match index, giving each
                // union group at this level its own name.
                var sTableName = string.Format(NUIONTABLE_FORMAT, i_nLevel, i);
                // Drops the group's outer parentheses, leaving "(SELECT ...) UNION (SELECT ...)".
                string strSQLOnly = matchValueAll.Substring(1, matchValueAll.Length - 1 - 1);
                Regex regex_unionOnlySelect = new Regex(UNIONSELECT_PATTERN, opt);
                var matches_union = regex_unionOnlySelect.Matches(strSQLOnly);
                var countMatch = matches_union.Count;

                // One UNION ALL anywhere in the group makes the whole group a UNION ALL.
                bool isUnionAll = new Regex(@"UNION(\s)+(ALL)", opt).IsMatch(strSQLOnly);
                var EcUnionType = isUnionAll ? Command.EC_Type.ECT_UNIONALL : Command.EC_Type.ECT_UNION;
                // Parts go from last to first so each removal keeps earlier indexes valid; for
                // "(A) UNION (B) UNION (C)" the matches are A and B, handled B then A, and C is
                // left over, so listCmds ends as B, A, C.
                for (int j = countMatch- 1; j >= 0 && errMsg == null; j--)
                {
                    Match match_unionselect = matches_union[j];
                    string strSQLUnionName = match_unionselect.Value;
                    //detach out the a part
                    strSQLUnionName = strSQLUnionName.Substring(1, strSQLUnionName.LastIndexOf(@")") - 1);
                    Command cmdResult;
                    errMsg = recursiveHandleSelect(strSQLUnionName, out cmdResult, i_nLevel + 1);
                    if (errMsg != null) break;
                    listCmds.Add(cmdResult);
                    // Removing each handled part leaves only the final "(SELECT ...)" in
                    // strSQLOnly.
                    strSQLOnly = strSQLOnly.Remove(match_unionselect.Index,match_unionselect.Length);
                }
                strSQLOnly = strSQLOnly.Trim();
                //Last Part
                if (errMsg == null)
                {
                    // Strips the last part's parentheses before its recursive call.
                    strSQLOnly = strSQLOnly.Substring(1, strSQLOnly.Length - 1 - 1);
                    Command cmdResult;
                    errMsg = recursiveHandleSelect(strSQLOnly, out cmdResult, i_nLevel + 1);
                    // This break leaves the outer loop over union groups.
                    if (errMsg != null) break;
                    listCmds.Add(cmdResult);
                    // The first part Command with a non-null _dbiRunning supplies it to the union
                    // Command.
                    var cmdRunning = listCmds.FirstOrDefault(f => f._dbiRunning != null);
                    //Union ALl cmds
                    Command cmdUnion = null;
                    if (EcUnionType == Command.EC_Type.ECT_UNIONALL)
                    {
                        cmdUnion = Command.SetupUnionAllCmd(cmdRunning._dbiRunning, listCmds.ToArray());
                    }
                    else
                    {
                        cmdUnion = Command.SetupUnionCmd(cmdRunning._dbiRunning, listCmds.ToArray());
                    }
                    // Registers the union Command under its generated name so a FROM or JOIN term
                    // with that name finds it.
                    dicNestCmd.Add(sTableName, cmdUnion);
                }
                // Splices the name, padded with spaces, over the whole group so it reads as a
                // table term.
                sCurrentSQL = sCurrentSQL.Substring(0, union_Matches[i].Index) + " "+sTableName+" " + sCurrentSQL.Substring(union_Matches[i].Index + union_Matches[i].Length);
            }
            //Break Nest Stataments
            var matches = regex_nestSelect.Matches(sCurrentSQL);
            var nCount = matches.Count;

            List<Tuple<int, string, Command>> listNestCmd = new List<Tuple<int, string, Command>>();

            // Each sub-SELECT body, without its parentheses, is built one level deeper; the tuple
            // keeps the match index for the name, the matched text for replacement and the
            // Command.
            for (int i = nCount - 1; i >= 0 && errMsg == null; i--)
            {
                Match match = matches[i];
                string strMatchValue = match.Value;
                int nLength = strMatchValue.Length;
                string strSQL = strMatchValue.Substring(1, nLength - 1 - 1);

                Command curCmd;
                errMsg = recursiveHandleSelect(strSQL, out curCmd, i_nLevel + 1);
                if (errMsg != null) break;
                listNestCmd.Add(Tuple.Create(i, matches[i].Value,  curCmd));
            }
            if (errMsg == null)
            {
                // Replacement waits until every sub-SELECT has succeeded, so on an error
                // sCurrentSQL and dicNestCmd get none of these names.
                foreach (Tuple<int, string, Command> tp in listNestCmd)
                {
                    string strCurTableName = string.Format(NESTTABLE_FORMAT, i_nLevel, tp.Item1);
                    dicNestCmd.Add(strCurTableName, tp.Item3);
                    // string.Replace swaps every occurrence of the matched text for the name built
                    // from NESTTABLE_FORMAT with the level and match index.
                    sCurrentSQL = sCurrentSQL.Replace(tp.Item2, strCurTableName);
                }
            }
            if (errMsg == null)
                errMsg = handleSelectStatement(sCurrentSQL, out cmdRlt, dicNestCmd);
            o_siOutput = cmdRlt;
            return errMsg;
        }
        /// <summary>
        /// Template without named parameters; the base receives null for them.
        /// </summary>
        public MSSQL_SQLTemplate(string i_sSQLTemplate, ASQLTemplate.DE_MakeSelectJoinByBlocks i_deCommandMaker = null) : base(i_sSQLTemplate, null, i_deCommandMaker) { }
        /// <summary>
        /// Template with named parameters, handed to the base together with the optional command
        /// maker.
        /// </summary>
        public MSSQL_SQLTemplate(string i_sSQLTemplate, Dictionary<string, object> i_dicNamedParameters, ASQLTemplate.DE_MakeSelectJoinByBlocks i_deCommandMaker = null) : base(i_sSQLTemplate, i_dicNamedParameters, i_deCommandMaker) { }
    }
}
