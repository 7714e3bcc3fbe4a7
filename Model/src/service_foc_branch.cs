/*
 * Links one service_foc rule to one branch; both Guids form the key.
 */
using System;

namespace Model
{
    public class service_foc_branch
    {
        [PrimaryKey]
        [ParentKey]
        public System.Guid servicefocid { get; set; }
        [PrimaryKey]
        public System.Guid branchid { get; set; }
    }
}
