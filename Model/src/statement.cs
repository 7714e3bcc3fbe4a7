/*
 * A generated statement for a period: a period type, a year, an optional month, optional generated
 * and done times, an optional branch, and a start and end date. It owns currency-rate rows keyed
 * by statementid and currid, and detail rows keyed by statementid, detailcode and refid.
 * statement_result is a lighter listing shape that adds a name.
 */
using Model;
using System;

namespace Model
{
    public class statement : common_field
    {
        [PrimaryKey]
        public System.Guid statementid { get; set; }
        public string periodtype { get; set; }
        public int year { get; set; }
        /// <summary>
        /// month is nullable, so a statement can cover a whole year; generatedat, doneat and
        /// branchid are optional in the same way.
        /// </summary>
        public int? month { get; set; }
        public DateTime? generatedat { get; set; }
        public DateTime? doneat { get; set; }
        public Guid? branchid { get; set; }

        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }

        /// <summary>
        /// Neither child array has a default, so both are null on a new statement until filled.
        /// </summary>
        [Ignore]
        public statement_curr_rate[] statement_curr_rates { get; set; }
        [Ignore]
        public statement_detail[] statement_details { get; set; }
    }

    public class statement_curr_rate
    {
        [PrimaryKey]
        [ForeignKey, ParentKey]
        public System.Guid statementid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public string currid { get; set; }
        /// <summary>
        /// One rate per currency per statement, since currid is part of the key.
        /// </summary>
        public decimal rate { get; set; }
    }

    public class statement_detail
    {
        [PrimaryKey]
        [ForeignKey, ParentKey]
        public System.Guid statementid { get; set; }
        [PrimaryKey]
        public string detailcode { get; set; }
        /// <summary>
        /// Because the key is statementid, detailcode and refid, the same refid can appear under
        /// several codes but only once per code.
        /// </summary>
        [PrimaryKey]
        public String refid { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public decimal amount { get; set; }   
    }

    public class statement_result
    {
        public System.Guid statementid { get; set; }
        public string name { get; set; }
        public int year { get; set; }
        public int? month { get; set; }

        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }
}
