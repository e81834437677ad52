/*
 * Describes a link to another table: the table name, a string map Pars and a list of display
 * columns, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace PELTAVIK.COM.ArsenalDB
{
    public class ForeignRelation
    {
        public Dictionary<string, string> Pars { get; set; }

        public List<string> ForeignDisplayColumns { get; set; }

        public string ForeignTable { get; set; }

        public ForeignRelation() 
        {
            Pars = new Dictionary<string, string>();
            ForeignDisplayColumns = new List<string>();
        }
    }
}
