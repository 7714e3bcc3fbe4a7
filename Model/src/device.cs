/*
 * A device login record with a three-part string key, and since none of the key fields has a
 * default, all three start null.
 */
using System;

namespace Model
{
    public class device
    {
        [PrimaryKey()]
        public string userid { get; set; }
        [PrimaryKey()]
        public string deviceid { get; set; }
        [PrimaryKey()]
        public string license_type { get; set; }

        public DateTime last_login { get; set; } = System.DateTime.Now;
        public bool active { get; set; } = false;
    }
}
