/*
 * Sync payloads. tran_data carries one typed object. tran_result and master_result report a row
 * count and an error message per item. tran_success_data lists ids by type. tran_data_param
 * batches tran_data entries under a bname.
 */
using System;
using System.Collections.Generic;

namespace Model
{
	public class tran_data
	{
        public Guid id { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Declared as object, with the type string traveling alongside it.
        /// </summary>
        public object data { get; set; }
        public string ttype { get; set; }
    }
    public class tran_result
    {
        public Guid id { get; set; }
        public string type { get; set; }
        public int rows { get; set; }
        public string err_msg { get; set; }
    }
    public class master_result
    {
        /// <summary>
        /// A string id, unlike the Guid id in tran_result.
        /// </summary>
        public string id { get; set; }
        public string type { get; set; }
        public int rows { get; set; }
        public string err_msg { get; set; }
    }
    public class tran_success_data
    {
        public Guid[] ids { get; set; }
        public string type { get; set; }
    }
    public class tran_info
    {
        public Guid id { get; set; }
        public string type { get; set; }
        public DateTime tran_at { get; set; }
        public string ttype { get; set; }
    }

    public class tran_data_param
    {
        public string bname { get; set; }
        public IEnumerable<tran_data> data { get; set; } = new List<tran_data>();
    }
}
