using System.Collections.Generic;
using TSQL.Tokens;

namespace PELTAVIK.COM.ArsenalDB.SQL
{
    /// <summary>
    /// A token with its place in the logic string and the term it starts.
    /// </summary>
    public class TSQLTokenEx
    {
        public TSQLToken OriginToken { get; set; }
        public int LogicIndex { get; set; }

        /// <summary>
        /// -1 until the token falls in a matched term.
        /// </summary>
        public int TermStartLogicIndex { get; set; } = -1;
        public string RealTerm { get; set; }
        public string MatchTerm { get; set; }

        /// <summary>
        /// The tokens of the term.
        /// </summary>
        public List<TSQLTokenEx> TermRelated { get; set; }

        /// <summary>
        /// Alias of a table term: the last token for ii and i.i.ii.
        /// </summary>
        public string GetTableAlias => MatchTerm == "ii" || MatchTerm == "i.i.ii" ? TermRelated[TermRelated.Count - 1].OriginToken.Text : null;

        /// <summary>
        /// db.table for i.i.ii (the schema dropped), else the table.
        /// </summary>
        public string GetTableFullName => MatchTerm == "i.i.ii" ? TermRelated[0].OriginToken.Text + "." + TermRelated[4].OriginToken.Text : TermRelated[0].OriginToken.Text;

        public string GetNestTableName => GetTableFullName.StartsWith(ASQLTemplate.NESTTABLE_PREFIX) || GetTableFullName.StartsWith(ASQLTemplate.NUIONTABLE_PREFIX) ? GetTableFullName : null;
    }
}
