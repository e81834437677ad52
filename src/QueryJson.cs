/*
 * Collects the table blocks of one select and wraps them in a select Command. AddBlock appends
 * blocks in order, with the first as the main table. MakeCommand gives this same instance to the
 * Command, so blocks added later still show in its Query.
 */
using System.Collections.Generic;

namespace PELTAVIK.COM.ArsenalDB
{
    public class QueryJson
    {
        public List<QueryJsonElement> Blocks { get; private set; }

        public QueryJson()
        {
            Blocks = new List<QueryJsonElement>();
        }

        /// <summary>
        /// The first block is the main table; the later ones need a jointype.
        /// </summary>
        public string AddBlock(params QueryJsonElement[] i_pqje)
        {
            foreach (QueryJsonElement qje in i_pqje)
            {
                // Blocks before the failing one stay in the list and the rest are skipped. The
                // first block of an empty list may have any jointype.
                if (Blocks.Count > 0 && qje.jointype == null)
                {
                    return "msg.jointype_miss";
                }
                Blocks.Add(qje);
            }
            return null;
        }

        public string MakeCommand(TableInfo i_tiMain, out Command o_cSelect)
        {
            o_cSelect = null;
            if (Blocks.Count == 0)
            {
                return "msg.blocks_miss";
            }

            o_cSelect = new Command(Command.EC_Type.ECT_SELECT, i_tiMain) { Query = this };
            return null;
        }
    }
}
