/*
 * A city row carries a name, region, sort number and three place-code strings. Its routes array
 * lists route ids in the same cityid and routeid pairing that city_route stores.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class city: common_field
    {
        public city()
        {
            // A new city starts with an empty, not null, routes array, so it can be enumerated
            // straight away.
            routes = new Guid[] { };
        }

        [PrimaryKey]
        public virtual System.Guid cityid { get; set; }
        public string name { get; set; }
        public string region { get; set; }
        public string sortno { get; set; }
        public string st_pcode { get; set; }
        public string dt_pcode { get; set; }
        public string ts_pcode { get; set; }

        [Ignore]
        public virtual Guid[] routes { get; set; }
    }
}
