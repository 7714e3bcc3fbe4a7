namespace RalriVio.Models
{
    public enum SignType
    {
        /// <summary>
        /// Ký của nhân viên bán hàng
        /// </summary>
        SalePersonSign = 0,
        /// <summary>
        /// Ký của khách hàng
        /// </summary>
        CustomerSign = 1,
        /// <summary>
        /// Ký của nhân viên kho
        /// </summary>
        StockCheckerSign = 2,
        /// <summary>
        /// Ký gộp của Saleperson và Customer
        /// </summary>
        SalePersonCustomerSign = 3,
    }
}
