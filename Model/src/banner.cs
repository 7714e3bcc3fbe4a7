/*
 * Banner text with four image URL slots, each paired with an Ignore-marked char file-type field,
 * and banner_file carrying one uploaded file as a stream.
 */
using System.IO;

namespace Model
{
	public class banner
	{
        [PrimaryKey()]
        public int bid { get; set; }
        public string btext { get; set; } = "";
        public string burl_p { get; set; } = "";
        public string burl_t { get; set; } = "";
        public string burl_l { get; set; } = "";
        public string burl_d { get; set; } = "";
        public string btext_m { get; set; } = "";

        [Ignore]
        public char burl_p_file_type { get; set; }
        [Ignore]
        public char burl_t_file_type { get; set; }
        [Ignore]
        public char burl_l_file_type { get; set; }
        [Ignore]
        public char burl_d_file_type { get; set; }
    }
    public class banner_file
    {
        public char file_type { get; set; }
        public string file_name { get; set; }
        /// <summary>
        /// The class holds the stream but has no dispose logic, so whoever creates the stream is
        /// the one who closes it.
        /// </summary>
        public Stream file_data { get; set; }
    }
}
