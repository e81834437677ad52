/*
 * xUnit facts that feed T-SQL text through MSSQL_SQLTemplate and check the Command it builds:
 * block layout for joins, nested selects and unions, the shape of WHERE and ON trees,
 * real-to-virtual database names, and the error strings or exceptions for input it refuses. The
 * translate helper asserts a null result from GetCommand, so any refusal fails the calling fact
 * right there. assertLeaf checks one comparison leaf: the alias of its target block, its column,
 * its operator and its parameter list. Parameter names in the SQL resolve through the dictionary,
 * so @min shows up as 100 in the expected leaves.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PELTAVIK.COM.ArsenalDB;
using PELTAVIK.COM.ArsenalDB.SQL;
using Tests.SHOP;
using Xunit;

namespace Tests
{
    public class TemplateTests
    {
        private static readonly Dictionary<string, object> _parameters = new Dictionary<string, object> { { "@min", 100 }, { "@a", 1 }, { "@b", 2 } };

        private static Command translate(string i_sSQL, Dictionary<string, object> i_dicParameters = null)
        {
            Command cmd;
            // A null dictionary falls back to the shared _parameters.
            Assert.Null(new MSSQL_SQLTemplate(i_sSQL, i_dicParameters ?? _parameters).GetCommand(out cmd));
            return cmd;
        }

        private static void assertLeaf(WhereNode i_wn, string i_sAlias, string i_sColumn, WhereNode.EColumnOperation i_eco, params object[] i_po)
        {
            // Target is the block the leaf belongs to, identified here by its alias.
            Assert.Equal(i_sAlias, i_wn.Target.tablealias);
            Assert.Equal(i_sColumn, i_wn.Column);
            Assert.Equal(i_eco, i_wn.ColumnOperation);
            // Parameters compare element by element, and for column-to-column operators the list
            // holds the other column's text, such as "c.id".
            Assert.Equal(i_po, i_wn.ColumnParameters);
        }

        [Fact]
        public void JoinTemplate_GivesBlocks()
        {
            Command cmd = translate("SELECT o.id, c.name FROM SHOP.dbo.Orders o LEFT JOIN SHOP.dbo.Customers c ON o.cid = c.id "
                + "WHERE o.total > @min AND c.id IN (@a, @b) ORDER BY o.id DESC");

            Assert.Equal(Command.EC_Type.ECT_SELECT, cmd.CmdType);
            QueryJsonElement qjeMain = cmd.Query.Blocks[0], qjeJoin = cmd.Query.Blocks[1];
            // The schema dbo is dropped, so the table becomes db.table and databaseinfo keeps only
            // the DB name, while the main block's jointype stays null.
            Assert.Equal(("SHOP.Orders", "o", "SHOP", null), (qjeMain.table, qjeMain.tablealias, qjeMain.databaseinfo, qjeMain.jointype));
            Assert.Equal(new[] { "o.id", "c.name" }, qjeMain.selectcols);
            Assert.Equal(WhereNode.ENodeOperation.ENO_AND, qjeMain.wherecols.NodeOperation);
            assertLeaf(qjeMain.wherecols.ChildrenNodes[0], "o", "total", WhereNode.EColumnOperation.EOT_GT, 100);
            // The IN list becomes EOT_IN with both values in order, and this condition on the
            // joined alias c still sits in the main block's wherecols.
            assertLeaf(qjeMain.wherecols.ChildrenNodes[1], "c", "id", WhereNode.EColumnOperation.EOT_IN, 1, 2);
            // Each leaf's TableType is expected to resolve to the entity class of the table its
            // alias names.
            Assert.Equal(typeof(Orders), qjeMain.wherecols.ChildrenNodes[0].TableType);
            Assert.Equal(typeof(Customers), qjeMain.wherecols.ChildrenNodes[1].TableType);
            Assert.Equal(new[] { "o.id DESC" }, qjeMain.ordercols);
            // With no GROUP BY, groupcols stays null rather than an empty list.
            Assert.Null(qjeMain.groupcols);
            Assert.Equal(("SHOP.Customers", "c", "LEFT JOIN"), (qjeJoin.table, qjeJoin.tablealias, qjeJoin.jointype));
            // In the ON clause o.cid = c.id, a column compared with a column gives EOT_COLUMNEQ,
            // and the parameter is the right-hand column text.
            assertLeaf(qjeJoin.oncols, "o", "cid", WhereNode.EColumnOperation.EOT_COLUMNEQ, "c.id");
        }

        [Fact]
        public void NestedSelectAndUnions_GiveNestTableCommand()
        {
            Command cmd = translate("SELECT t.id FROM (SELECT o.id FROM SHOP.dbo.Orders o WHERE o.total > @min) t WHERE (t.id = @a)");
            QueryJsonElement qje = cmd.Query.Blocks[0];
            // The derived table keeps its alias t, and its table is expected to be the full name
            // of Orders, the class behind the inner select, while that select lives in
            // nestTableCommand.
            Assert.Equal(("t", typeof(Orders).FullName), (qje.tablealias, qje.table));
            assertLeaf(qje.nestTableCommand.Query.Blocks[0].wherecols, "o", "total", WhereNode.EColumnOperation.EOT_GT, 100);
            // A parenthesised single condition becomes the leaf itself, with no wrapping node.
            assertLeaf(qje.wherecols, "t", "id", WhereNode.EColumnOperation.EOT_EQ, 1);

            foreach (string sUnion in new[] { "UNION ALL", "UNION" })
            {
                cmd = translate("SELECT u.id FROM ((SELECT o.id FROM SHOP.dbo.Orders o) " + sUnion + " (SELECT c.id FROM SHOP.dbo.Customers c)) u WHERE (u.id = @a)");
                Command cmdUnion = cmd.Query.Blocks[0].nestTableCommand;
                // UNION gives ECT_UNION and UNION ALL gives ECT_UNIONALL, with UnionCommands in
                // source order.
                Assert.Equal(sUnion == "UNION" ? Command.EC_Type.ECT_UNION : Command.EC_Type.ECT_UNIONALL, cmdUnion.CmdType);
                Assert.Equal("SHOP.Orders", cmdUnion.UnionCommands[0].Query.Blocks[0].table);
                Assert.Equal("SHOP.Customers", cmdUnion.UnionCommands[1].Query.Blocks[0].table);
            }
        }

        [Fact]
        public void RealDBName_BecomesVirtual()
        {
            MSSQL_SQLTemplate template = new MSSQL_SQLTemplate("SELECT o.id FROM REALSHOP.dbo.Orders o", _parameters);
            // The instance map renames the database part, so REALSHOP.dbo.Orders becomes
            // SHOP.Orders.
            template.MapRealDBNameToVirtualDBName = new ConcurrentDictionary<string, string> { ["REALSHOP"] = "SHOP" };
            Command cmd;
            Assert.Null(template.GetCommand(out cmd));
            Assert.Equal("SHOP.Orders", cmd.Query.Blocks[0].table);

            // With no instance map set, the static CustomizeDBMgr entry is expected to apply. The
            // entry stays in the shared static dictionary for the rest of the test run.
            CustomizeDBMgr.DBNameToVirtualDBName["REALSHOP_MGR"] = "SHOP";
            Assert.Equal("SHOP.Customers", translate("SELECT c.id FROM REALSHOP_MGR.dbo.Customers c").Query.Blocks[0].table);
        }

        [Fact]
        public void UntranslatableTemplates_AreRefused()
        {
            Command cmd;
            // UPDATE is refused with the prefix "NOT_SUPPORT_ATION: " followed by the statement
            // keyword.
            Assert.Equal("NOT_SUPPORT_ATION: UPDATE", new MSSQL_SQLTemplate("UPDATE SHOP.dbo.Orders SET total = 1", _parameters).GetCommand(out cmd));
            // Both the empty text and the two-statement text give ERROR_NUM_SQL, so exactly one
            // statement is expected.
            Assert.Equal("ERROR_NUM_SQL", new MSSQL_SQLTemplate("", _parameters).GetCommand(out cmd));
            Assert.Equal("ERROR_NUM_SQL", new MSSQL_SQLTemplate("SELECT o.id FROM SHOP.dbo.Orders o; SELECT c.id FROM SHOP.dbo.Customers c", _parameters).GetCommand(out cmd));
            Assert.Equal("NO_SQL", new MSSQL_SQLTemplate("SELECT FROM WHERE", _parameters).GetCommand(out cmd));
            // A select with no FROM has no blocks and leaves cmd null, and a union branch with no
            // FROM fails the whole command the same way.
            Assert.Equal("msg.blocks_miss", new MSSQL_SQLTemplate("SELECT @a", _parameters).GetCommand(out cmd));
            Assert.Null(cmd);
            Assert.Equal("msg.blocks_miss", new MSSQL_SQLTemplate("SELECT u.id FROM ((SELECT @a) UNION (SELECT c.id FROM SHOP.dbo.Customers c)) u", _parameters).GetCommand(out cmd));
            Assert.Null(cmd);
        }

        [Fact]
        public void AndBeforeOr_ParenthesesGroup_AndGroupBy()
        {
            // AND binds tighter than OR, so the tree is OR(AND(OR(...), total <= @min), cid >=
            // @b), and the unaliased cid is expected to take the alias o.
            QueryJsonElement qje = translate("SELECT o.cid FROM SHOP.dbo.Orders o WHERE (o.id = @a OR o.id <> @b) AND o.total <= @min OR cid >= @b "
                + "GROUP BY o.cid, o.id").Query.Blocks[0];

            WhereNode wnOr = qje.wherecols, wnAnd = wnOr.ChildrenNodes[0];
            Assert.Equal((WhereNode.ENodeOperation.ENO_OR, WhereNode.ENodeOperation.ENO_AND), (wnOr.NodeOperation, wnAnd.NodeOperation));
            Assert.Equal(WhereNode.ENodeOperation.ENO_OR, wnAnd.ChildrenNodes[0].NodeOperation);
            assertLeaf(wnAnd.ChildrenNodes[0].ChildrenNodes[1], "o", "id", WhereNode.EColumnOperation.EOT_NEQ, 2);
            assertLeaf(wnAnd.ChildrenNodes[1], "o", "total", WhereNode.EColumnOperation.EOT_LTEQ, 100);
            assertLeaf(wnOr.ChildrenNodes[1], "o", "cid", WhereNode.EColumnOperation.EOT_GTEQ, 2);
            Assert.Equal(new[] { "o.cid", "o.id" }, qje.groupcols);
        }

        [Fact]
        public void ColumnComparedWithColumn_AgainstWithValue()
        {
            WhereNode wn = translate("SELECT o.id FROM SHOP.dbo.Orders o JOIN SHOP.dbo.Customers c ON o.total >= c.id AND o.total < @min")
                .Query.Blocks[1].oncols;

            // Comparing with a column gives EOT_COLUMNGTEQ, while comparing with a parameter gives
            // the plain EOT_LT.
            assertLeaf(wn.ChildrenNodes[0], "o", "total", WhereNode.EColumnOperation.EOT_COLUMNGTEQ, "c.id");
            assertLeaf(wn.ChildrenNodes[1], "o", "total", WhereNode.EColumnOperation.EOT_LT, 100);
        }

        [Fact]
        public void UnhandledConditions_Throw()
        {
            Command cmd;
            // These cases throw ArgumentException instead of returning a message: an unknown
            // parameter name, a template built with no parameters dictionary, and an alias x that
            // names no table.
            Assert.Throws<ArgumentException>(() => translate("SELECT o.id FROM SHOP.dbo.Orders o WHERE o.total > @missing"));
            Assert.Throws<ArgumentException>(() => new MSSQL_SQLTemplate("SELECT o.id FROM SHOP.dbo.Orders o WHERE o.total > @min").GetCommand(out cmd));
            Assert.Throws<ArgumentException>(() => translate("SELECT o.id FROM SHOP.dbo.Orders o WHERE x.total > @min"));
        }
    }
}
