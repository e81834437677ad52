/*
 * Test entities for the SHOP database: Orders carries column properties and TableMisc JSON
 * metadata, and Customers is the table its cid foreign relation points to.
 */
using PELTAVIK.COM.ArsenalDB;

namespace Tests.SHOP
{
    [TableMisc("{\"PKColumns\":[\"id\"],\"ForeignRelations\":{\"cid\":{\"ForeignTable\":\"SHOP.Customers\",\"Pars\":{\"cid\":\"id\"}}},\"UniqueIndexes\":[{\"Item1\":\"ux_code\",\"Item2\":[\"code\"]}]}")]
    public class Orders : EntityBase
    {
        public int total { get; set; }
        public string region { get; set; }
        public bool paid { get; set; }
    }

    public class Customers : EntityBase { }
}
