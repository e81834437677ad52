/*
 * Carries per-table metadata: source SQL, catalog, table name, primary-key columns, foreign
 * relations and unique indexes. TableMiscAttribute fills it from a JSON string placed on a class.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PELTAVIK.COM.ArsenalDB
{
    public class TableMisc
    {
        /// <summary>
        /// alas sql;
        /// </summary>
        public string SOURCE_SQL { get; set; }

        public string TABLE_CATALOG { get; set; }
        public string TABLE_NAME { get; set; }

        public List<string> PKColumns { set; get; }

        /// <summary>
        /// key:local name, value: target table.column.
        /// </summary>
        public Dictionary<string, ForeignRelation> ForeignRelations { set; get; }

        /// <summary>
        /// Tuple<tname,Columns>
        /// </summary>
        public List<Tuple<string,List<string>>> UniqueIndexes { get; set; }

        /// <summary>
        /// UniqueIndexes is not created here, so it stays null unless it is set or present in the
        /// JSON.
        /// </summary>
        public TableMisc()
        {
            ForeignRelations = new Dictionary<string, ForeignRelation>();
            PKColumns = new List<string>();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TableMiscAttribute : Attribute
    {
        public TableMiscAttribute() { }
        /// <summary>
        /// Newtonsoft builds a TableMisc through its constructor, so properties missing from the
        /// JSON keep the empty collections; the parameterless attribute constructor leaves Data
        /// null.
        /// </summary>
        public TableMiscAttribute(string i_sJsonString)
        {
            Data = JsonConvert.DeserializeObject<TableMisc>(i_sJsonString);
        }

        public TableMisc Data { get; private set; }
    }
}
