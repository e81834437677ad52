/*
 * Base for SQL templates that keep template text and named parameters and turn them into a Command
 * through GetCommand. The static MakeSelectJoinByBlocks takes a list of QueryJsonElement blocks.
 * convertWherenode first merges each block's dictionary conditions into its WhereNode tree. All
 * blocks then go to one QueryJson, and the command is built against the first block's entity type.
 * A subclass can supply another builder through the constructor delegate.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PELTAVIK.COM.ArsenalDB.SQL
{
    public abstract class ASQLTemplate
    {
        public delegate string DE_MakeSelectJoinByBlocks(QueryJsonElementCollection i_qjelBlocks, out Command o_cSelect);
        public const string NESTTABLE_PREFIX = "NestTable_";

        /// <summary>
        /// NestTable_{0}_{1}
        /// </summary>
        public const string NESTTABLE_FORMAT = NESTTABLE_PREFIX + "{0}_{1}";
        public const string NUIONTABLE_PREFIX = "UnionTable_";

        /// <summary>
        /// UnionTable_{0}_{1}
        /// </summary>
        public const string NUIONTABLE_FORMAT = NUIONTABLE_PREFIX + "{0}_{1}";

        private ConcurrentDictionary<string, string> _MapRealDBNameToVirtualDBName = null;
        /// <summary>
        /// 虛擬DBNAME與實體DBNAME轉換表
        /// </summary>
        public ConcurrentDictionary<string, string> MapRealDBNameToVirtualDBName
        {
            set { _MapRealDBNameToVirtualDBName = value; }
            get
            {
                // If no map was set, the shared CustomizeDBMgr map is taken on first read; setting
                // null makes the next read fetch it again.
                if (_MapRealDBNameToVirtualDBName == null)
                {
                    _MapRealDBNameToVirtualDBName = CustomizeDBMgr.DBNameToVirtualDBName;
                }

                return _MapRealDBNameToVirtualDBName;
            }
        }
        public Dictionary<string, object> NamedParameters { get; private set; }
        public System.Type MainType { get; protected set; }
        public string SQLTemplate { get; set; }

        internal DE_MakeSelectJoinByBlocks deCommandMaker;
        protected RegexOptions opt;

        protected ASQLTemplate(string i_sSQLTemplate, Dictionary<string, object> i_dicNamedParameters, DE_MakeSelectJoinByBlocks i_deCommandMaker = null)
        {
            SQLTemplate = i_sSQLTemplate;
            NamedParameters = i_dicNamedParameters;
            // Regexes in subclasses run with ^ and $ matching at each line, and whitespace in
            // their patterns is ignored.
            opt = RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline;
            deCommandMaker = i_deCommandMaker != null ? i_deCommandMaker : MakeSelectJoinByBlocks;
        }

        #region interface

        public abstract string GetCommand(out Command o_cOutput);
        #endregion


        /// <summary>
        /// Returns null on success and a message key otherwise; o_cSelect stays null when the block
        /// list is empty or AddBlock reports a message.
        /// </summary>
        public static string MakeSelectJoinByBlocks(QueryJsonElementCollection i_qjelBlocks, out Command o_cSelect)
        {
            Command cSelect = null;
            string sMsg = null;

            //聯集數量沒有上限
            List<QueryJsonElement> lstQuery = i_qjelBlocks;

            if (lstQuery == null || lstQuery.Count == 0)
            {
                sMsg = "msg.blocks_miss";
            }
            else
            {
                // Runs before AddBlock so that the blocks handed over already carry their merged
                // where tree and databaseinfo.
                convertWherenode(ref lstQuery);

                QueryJson qj = new QueryJson();
                sMsg = qj.AddBlock(lstQuery.ToArray());
                if (sMsg == null)
                {
                    // Only the first block decides the target table, so the order of the blocks
                    // matters.
                    sMsg = qj.MakeCommand(new TableInfo() { TargetTable = _GetEntityType(lstQuery[0].table) }, out cSelect);
                    // If the first block names a SelectInsertTable, the finished select becomes a
                    // select-insert command.
                    if (sMsg == null && lstQuery[0].SelectInsertTable != null)
                    {
                        cSelect.ChangeCmdType(Command.EC_Type.ECT_SELECTINSERT);
                    }
                }
            }

            o_cSelect = cSelect;

            return sMsg;
        }

        /// <summary>
        /// For each block, turns dicwherecols into a WhereNode and ANDs it with any existing
        /// wherecols; when only one side exists it is kept as is, so wherecols ends null only if
        /// both are null.
        /// </summary>
        protected static void convertWherenode(ref List<QueryJsonElement> io_data)
        {
            if (io_data == null) return;

            for (int i = 0; i < io_data.Count; i++)
            {
                QueryJsonElement qje = io_data[i];
                var ttData = _GetEntityType(qje.table);
                // Takes the second dot-separated segment of the type's full name, e.g. a type
                // A.Sales.Order gives Sales.
                qje.databaseinfo = ttData.FullName.Split('.')[1]; //for SelectJsonCmd
                WhereNode wn = Command.whereDictionary2WhereNode(ttData, qje.dicwherecols);
                if (qje.wherecols == null)
                {
                    qje.wherecols = wn;
                }
                else
                {
                    if (wn != null)
                    {
                        qje.wherecols = new WhereNode(
                            WhereNode.ENodeOperation.ENO_AND,
                            qje.wherecols, wn);
                    }
                }
            }
        }

        private static System.Type _GetEntityType(string i_sEntityName)
        {
            return LogisticsUtil.ClassHelper.GetTypeByFullNameEndWithTerm(i_sEntityName);
        }
    }
}
