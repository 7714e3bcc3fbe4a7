/*
 * Currency rows keyed by a random rowid, with currid as the NaturalKey-marked code that other
 * records hold as a string.
 */
using System;

namespace Model
{
	public class currency : common_field
	{
        [PrimaryKey()]
        public virtual Guid rowid { get; set; } = Guid.NewGuid();
        [NaturalKey()]
        public string currid { get; set; } = "";
        public string curr_name { get; set; } = "";
        public decimal rate { get; set; } = 1.0M;
        public int dec_place { get; set; } = 2;

        [UpdateIgnore()]
        public int sorting { get; set; } = 0;
	}
}
