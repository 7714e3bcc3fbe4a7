/*
 * Maps a city to a SQLite table keyed by cityid; the routes array is not mapped.
 */
using System;

namespace RalriVio.Models
{
    public class City : Model.city 
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid cityid { get; set; }

        [SQLite.Ignore]
        public override Guid[] routes { get => base.routes; set => base.routes = value; }
    }
}
