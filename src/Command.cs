/*
 * Holds one query to run: either a select whose blocks sit in Query, or a union or union all of
 * other Commands in UnionCommands, together with the DBInfo it runs against. QueryJson.MakeCommand
 * creates the select form, and the two Setup methods create the union forms.
 * whereDictionary2WhereNode turns column = value pairs into a condition tree for an entity type.
 */
using System;
using System.Collections.Generic;

namespace PELTAVIK.COM.ArsenalDB
{
    public class Command
    {
        public enum EC_Type
        {
            ECT_SELECT,
            ECT_SELECTINSERT,
            ECT_UNION,
            ECT_UNIONALL
        }

        public EC_Type CmdType { get; private set; }

        /// <summary>
        /// The blocks of a select.
        /// </summary>
        public QueryJson Query { get; internal set; }

        /// <summary>
        /// The parts of a union.
        /// </summary>
        public Command[] UnionCommands { get; private set; }

        /// <summary>
        /// SelectInfo.GenerateCommand casts this to TableInfo to name a nested table, so a Command
        /// used as nestTableCommand needs a TableInfo here, or that cast throws.
        /// </summary>
        internal DBInfo _dbiRunning;

        internal Command(EC_Type i_eType, DBInfo i_dbiRunning)
        {
            CmdType = i_eType;
            _dbiRunning = i_dbiRunning;
        }

        public void ChangeCmdType(EC_Type i_eType)
        {
            CmdType = i_eType;
        }

        public static Command SetupUnionCmd(DBInfo i_dbiRunning, params Command[] i_pcmd)
        {
            // The params array is stored as given, not copied, and no Query is set.
            return new Command(EC_Type.ECT_UNION, i_dbiRunning) { UnionCommands = i_pcmd };
        }

        public static Command SetupUnionAllCmd(DBInfo i_dbiRunning, params Command[] i_pcmd)
        {
            return new Command(EC_Type.ECT_UNIONALL, i_dbiRunning) { UnionCommands = i_pcmd };
        }

        /// <summary>
        /// AND of column = value, a leaf a pair; null for no pair.
        /// </summary>
        public static WhereNode whereDictionary2WhereNode(Type i_t, Dictionary<string, object> i_dicWhere)
        {
            if (i_dicWhere == null || i_dicWhere.Count == 0)
            {
                return null;
            }

            WhereNode wn = new WhereNode(WhereNode.ENodeOperation.ENO_AND);
            foreach (KeyValuePair<string, object> kv in i_dicWhere)
            {
                // Each pair becomes an EOT_EQ leaf in the dictionary's enumeration order; a single
                // pair still gives an AND node with one child.
                wn.ChildrenNodes.Add(new WhereNode(kv.Key, WhereNode.EColumnOperation.EOT_EQ, i_t, kv.Value));
            }
            return wn;
        }
    }
}
