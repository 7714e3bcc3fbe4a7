using System;

namespace Model
{
    #region table 'synlog'

    /// <summary>
    /// Composite key bname plus ltype, so each pair holds one sync time and value.
    /// </summary>
    public class synlog
    {
        ///<summary>
        /// bname      ascii 
        ///</summary>
        [PrimaryKey]
        public string bname { get; set; }

        ///<summary>
        /// ltype      ascii 
        ///</summary>
        [PrimaryKey]
        public string ltype { get; set; }

        ///<summary>
        /// synat      datetime
        ///</summary>
        public DateTime? synat { get; set; }

        ///<summary>
        /// value      Int32 
        ///</summary>
        public int value { get; set; }
    }

    #endregion
}
