/*
 * xUnit facts that check the library's standalone helpers with no database behind them: building a
 * select command from hand-made blocks, turning a lambda into a WhereNode tree, reading TableMisc
 * JSON from an attribute, the StringBuilder search and slicing extensions, and the
 * SystemColumnInfo callback. Each fact builds its input inline and compares the results field by
 * field. Several facts pack a few fields into one tuple so that a single Assert.Equal covers them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTAVIK.COM.ArsenalDB;
using PELTAVIK.COM.ArsenalDB.SQL;
using Tests.SHOP;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void MakeSelectJoinByBlocks_BuildsCommand()
        {
            // The first block taken from GetInst is the main block, and later blocks need a
            // jointype to count as joins.
            QueryJsonElementCollection blocks = new QueryJsonElementCollection();
            QueryJsonElement qjeMain = blocks.GetInst();
            qjeMain.table = "SHOP.Orders";
            // Setting SelectInsertTable is what turns the command type into ECT_SELECTINSERT, as
            // asserted below.
            qjeMain.SelectInsertTable = "SHOP.Archive";
            qjeMain.wherecols = new WhereNode("total", WhereNode.EColumnOperation.EOT_GT, typeof(Orders), 5);
            // The dictionary conditions are folded into the where tree. The expected result is an
            // AND of the original wherecols and a child node whose own children are equality
            // leaves, with TableType taken from the block's table, here region EQ "x" on Orders.
            qjeMain.dicwherecols = new Dictionary<string, object> { { "region", "x" } };
            QueryJsonElement qjeJoin = blocks.GetInst();
            qjeJoin.table = "SHOP.Customers";
            qjeJoin.jointype = "JOIN";

            Command cmd;
            // A null return means success, and failures come back as message keys instead.
            Assert.Null(ASQLTemplate.MakeSelectJoinByBlocks(blocks, out cmd));

            Assert.Equal(Command.EC_Type.ECT_SELECTINSERT, cmd.CmdType);
            WhereNode wn = cmd.Query.Blocks[0].wherecols;
            Assert.Equal(WhereNode.ENodeOperation.ENO_AND, wn.NodeOperation);
            Assert.Equal("total", wn.ChildrenNodes[0].Column);
            WhereNode wnDic = wn.ChildrenNodes[1].ChildrenNodes[0];
            Assert.Equal(("region", WhereNode.EColumnOperation.EOT_EQ, typeof(Orders)), (wnDic.Column, wnDic.ColumnOperation, wnDic.TableType));
            Assert.Equal("x", wnDic.ColumnParameters[0]);
            // A second block with no jointype is refused with msg.jointype_miss, and an empty
            // collection is refused with msg.blocks_miss.
            qjeJoin.jointype = null;
            Assert.Equal("msg.jointype_miss", ASQLTemplate.MakeSelectJoinByBlocks(blocks, out cmd));
            Assert.Equal("msg.blocks_miss", ASQLTemplate.MakeSelectJoinByBlocks(new QueryJsonElementCollection(), out cmd));
        }

        [Fact]
        public void GenNode_BuildsTreeFromLambda()
        {
            // lo is a captured local, and its value 7 is expected to be evaluated into the leaf's
            // parameter rather than kept as a reference.
            int lo = 7;
            // The && becomes ENO_AND with its children in source order, and the parenthesised ||
            // becomes a nested ENO_OR child.
            WhereNode wn = WhereNode.GenNode<Orders>(f => f.total > lo && (f.region == "x" || f.total <= 3));

            Assert.Equal(WhereNode.ENodeOperation.ENO_AND, wn.NodeOperation);
            WhereNode wnGt = wn.ChildrenNodes[0], wnOr = wn.ChildrenNodes[1];
            Assert.Equal(("total", WhereNode.EColumnOperation.EOT_GT, typeof(Orders), (object)7), (wnGt.Column, wnGt.ColumnOperation, wnGt.TableType, wnGt.ColumnParameters[0]));
            Assert.Equal(WhereNode.ENodeOperation.ENO_OR, wnOr.NodeOperation);
            Assert.Equal(("region", WhereNode.EColumnOperation.EOT_EQ), (wnOr.ChildrenNodes[0].Column, wnOr.ChildrenNodes[0].ColumnOperation));

            // A bare bool member such as f.paid becomes paid EQ true, and the reversed comparison
            // 3 < f.total is expected to come out with the column first as total GT.
            wn = WhereNode.GenNode<Orders>(f => f.paid && 3 < f.total);
            Assert.Equal(("paid", WhereNode.EColumnOperation.EOT_EQ, (object)true), (wn.ChildrenNodes[0].Column, wn.ChildrenNodes[0].ColumnOperation, wn.ChildrenNodes[0].ColumnParameters[0]));
            Assert.Equal(("total", WhereNode.EColumnOperation.EOT_GT), (wn.ChildrenNodes[1].Column, wn.ChildrenNodes[1].ColumnOperation));
        }

        [Fact]
        public void TableMiscAttribute_ReadsJson()
        {
            // Data holds the object parsed from the JSON string on the Orders attribute.
            TableMisc tm = ((TableMiscAttribute)Attribute.GetCustomAttribute(typeof(Orders), typeof(TableMiscAttribute))).Data;

            Assert.Equal(new[] { "id" }, tm.PKColumns);
            Assert.Equal("SHOP.Customers", tm.ForeignRelations["cid"].ForeignTable);
            Assert.Equal("id", tm.ForeignRelations["cid"].Pars["cid"]);
            // Each unique index is a tuple whose Item1 is the index name and Item2 its column
            // list.
            Assert.Equal(("ux_code", "code"), (tm.UniqueIndexes[0].Item1, tm.UniqueIndexes[0].Item2[0]));
        }

        [Fact]
        public void StringBuilder_IndexOfAndSubString()
        {
            StringBuilder sb = new StringBuilder("select amount from sales");

            // "select amount " is 14 characters long, so "from" starts at offset 14, and a missing
            // term gives -1.
            Assert.Equal(14, sb.IndexOf("from"));
            Assert.Equal(-1, sb.IndexOf("where"));
            // SubString(start, length) returns a StringBuilder: start 7 skips "select ", and
            // length 6 takes "amount".
            Assert.Equal("amount", sb.SubString(7, 6).ToString());
            Assert.Equal("from sales", sb.SubString(14).ToString());
            // Start 20 plus length 10 runs past the 24-character text, so the call throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => sb.SubString(20, 10));
        }

        [Fact]
        public void SystemColumnInfo_UpdateHandsBothData()
        {
            Dictionary<string, object> dicInsert = null, dicUpdate = null;
            // The constructor takes a callback that receives the insert and update dictionaries.
            SystemColumnInfo sci = new SystemColumnInfo((i, u) => { dicInsert = i; dicUpdate = u; });
            sci.InsertData = new Dictionary<string, object> { { "created", 1 } };
            sci.UpdateData = new Dictionary<string, object> { { "updated", 2 } };

            sci.Update();

            // Assert.Same checks that the callback got the very same instances that were set, not
            // copies.
            Assert.Same(sci.InsertData, dicInsert);
            Assert.Same(sci.UpdateData, dicUpdate);
        }
    }
}
