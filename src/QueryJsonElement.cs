using System.Collections.Generic;

namespace PELTAVIK.COM.ArsenalDB
{
    /// <summary>
    /// One table (block) of a select.
    /// </summary>
    public class QueryJsonElement
    {
        /// <summary>
        /// DBName.TableName or TableName
        /// </summary>
        public string table { get; set; }
        public string tablealias { get; set; }
        public string databaseinfo { get; set; }

        /// <summary>
        /// JOIN, LEFT JOIN, RIGHT JOIN; null for the main block.
        /// </summary>
        public string jointype { get; set; }
        public WhereNode oncols { get; set; }
        public List<string> selectcols { get; set; }
        public WhereNode wherecols { get; set; }

        /// <summary>
        /// key: column, value: the value it equals.
        /// </summary>
        public Dictionary<string, object> dicwherecols { get; set; }
        public List<string> groupcols { get; set; }
        public List<string> ordercols { get; set; }
        public string SelectInsertTable { get; set; }

        /// <summary>
        /// The select or union that stands for this table.
        /// </summary>
        public Command nestTableCommand { get; set; }
    }

    public class QueryJsonElementCollection : List<QueryJsonElement>
    {
        public QueryJsonElement GetInst()
        {
            QueryJsonElement qje = new QueryJsonElement();
            Add(qje);
            return qje;
        }
    }
}
