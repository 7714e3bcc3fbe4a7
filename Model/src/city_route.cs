/*
 * Links one city to one route; the two Guids together form the primary key.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class city_route
    {
        [PrimaryKey]
        [ParentKey]
        public virtual System.Guid cityid { get; set; }
        [PrimaryKey]
        public virtual System.Guid routeid { get; set; }
    }
}
