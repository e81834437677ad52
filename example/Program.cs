/*
 * Reads a SQL template and its named parameters, either the built-in sample or the command-line
 * arguments, turns them into a Command with MSSQL_SQLTemplate and prints that Command as an
 * indented tree. Main builds the parameter dictionary. print walks union parts, query blocks and
 * nested table commands recursively, and join and condition format a block's column lists and
 * condition trees. When GetCommand returns a non-null message, that message is printed instead of
 * the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTAVIK.COM.ArsenalDB;
using PELTAVIK.COM.ArsenalDB.SQL;

namespace Example.SHOP
{
    public class Orders : EntityBase { }

    public class Customers : EntityBase { }
}

namespace Example
{
    /// <summary>
    /// Translates a template (the first argument, @name=value after it) and prints the Command.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string sSQL = "SELECT o.id, c.name FROM SHOP.dbo.Orders o LEFT JOIN SHOP.dbo.Customers c ON o.cid = c.id "
                + "WHERE o.total > @min AND c.id IN (@a, @b) ORDER BY o.id DESC";
            string[] arrParameter = { "@min=100", "@a=1", "@b=2" };
            // Any argument replaces both the sample SQL and every sample parameter, so passing
            // only a template leaves the dictionary empty.
            if (args.Length > 0)
            {
                sSQL = args[0];
                arrParameter = args.Skip(1).ToArray();
            }

            Dictionary<string, object> dicParameters = new Dictionary<string, object>();
            foreach (string sParameter in arrParameter)
            {
                // The split limit of two makes only the first '=' separate name from value:
                // "@s=a=b" gives "@s" and "a=b". An argument with no '=' gets an empty string, a
                // repeated name keeps its last value, and every value stays a string.
                string[] arrPair = sParameter.Split('=', 2);
                dicParameters[arrPair[0]] = arrPair.Length > 1 ? arrPair[1] : "";
            }

            Command cmd;
            string sMsg = new MSSQL_SQLTemplate(sSQL, dicParameters).GetCommand(out cmd);
            if (sMsg != null)
            {
                Console.WriteLine(sMsg);
                return;
            }
            print(cmd, "");
        }

        private static void print(Command i_cmd, string i_sIndent)
        {
            Console.WriteLine(i_sIndent + i_cmd.CmdType);
            // Union parts print first, two spaces deeper, before this command's own blocks, if it
            // has any.
            foreach (Command cmdPart in i_cmd.UnionCommands ?? new Command[0])
            {
                print(cmdPart, i_sIndent + "  ");
            }
            if (i_cmd.Query == null) return;

            foreach (QueryJsonElement qje in i_cmd.Query.Blocks)
            {
                // A null jointype marks the main block, which is shown as FROM.
                Console.WriteLine(i_sIndent + (qje.jointype ?? "FROM") + " " + qje.table + " " + qje.tablealias);
                Console.WriteLine(i_sIndent + "  selectcols: " + join(qje.selectcols));
                Console.WriteLine(i_sIndent + "  oncols: " + condition(qje.oncols));
                Console.WriteLine(i_sIndent + "  wherecols: " + condition(qje.wherecols));
                Console.WriteLine(i_sIndent + "  groupcols: " + join(qje.groupcols));
                Console.WriteLine(i_sIndent + "  ordercols: " + join(qje.ordercols));
                if (qje.nestTableCommand != null)
                {
                    print(qje.nestTableCommand, i_sIndent + "    ");
                }
            }
        }

        private static string join(List<string> i_lst)
        {
            return i_lst == null ? "" : string.Join(", ", i_lst);
        }

        private static string condition(WhereNode i_wn)
        {
            if (i_wn == null) return "";
            if (i_wn.IsLeaf)
            {
                // A leaf prints as alias.column, its operator and its parameters; a null Target
                // leaves just the dot before the column.
                return i_wn.Target?.tablealias + "." + i_wn.Column + " " + i_wn.ColumnOperation + " " + string.Join(", ", i_wn.ColumnParameters);
            }
            // Any operation other than ENO_AND prints as OR, and each child is formatted
            // recursively inside the parentheses.
            string sJoin = i_wn.NodeOperation == WhereNode.ENodeOperation.ENO_AND ? " AND " : " OR ";
            return "(" + string.Join(sJoin, i_wn.ChildrenNodes.Select(condition)) + ")";
        }
    }
}
