/*
 * Stores per-payname client id, client secret and receiver id strings, keyed by rowid, with
 * payname as the natural key.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class smart_pay : common_field
    {
        [PrimaryKey]
        public virtual System.Guid rowid { get; set; }
        [NaturalKey]
        public virtual string payname { get; set; }
        public String clientId { get; set; }
        public String clientSecret { get; set; }
        public String receiverId { get; set; }

    }
}
