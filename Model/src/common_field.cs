/*
 * Shared audit columns inherited by many entities here, where @lock escapes the C# keyword lock.
 */
using System;

namespace Model
{
	public class common_field
	{
        public string userid { get; set; } = "";
        public bool @lock { get; set; } = false;
        public bool dirty { get; set; } = false;
        public DateTime dirtyat { get; set; } = DateTime.Now;
    }
}
