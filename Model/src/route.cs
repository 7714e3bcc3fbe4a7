/*
 * A route has an id, a name and a branchid marked as foreign key; cities reach it through
 * city_route.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class route: common_field
    {
        [PrimaryKey]
        public virtual System.Guid routeid { get; set; }
        public string name { get; set; }
        [ForeignKey]
        public System.Guid branchid { get; set; }
    }
}
