namespace Model
{
    #region table 'township_delivery'

    /// <summary>
    /// One fee per ts_pcode since the code is the whole key.
    /// </summary>
    public class township_delivery
    {
        ///<summary>
        /// *ts_pcode     string
        ///</summary>
        [PrimaryKey]
        public virtual string ts_pcode { get; set; }

        ///<summary>
        /// deli_fee      double
        ///</summary>
        public decimal deli_fee { get; set; }
    }
    #endregion
}
