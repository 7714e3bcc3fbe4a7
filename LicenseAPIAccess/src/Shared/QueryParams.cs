namespace LicenseAPIAccess
{
    /// <summary>
    /// Request bodies of the Seller existence checks: a value, an API endpoint, or a seller code
    /// with the endpoint it wants.
    /// </summary>
    public class QueryStringParam
    {
        public QueryStringParam(string value) => this.value = value;
        public string value { get; set; }
    }

    public class QueryEndPointParam
    {
        public QueryEndPointParam(string apiEndPoint) => ApiEndPoint = apiEndPoint;
        public string ApiEndPoint { get; set; }
    }

    public class QueryCheckEndPointParam
    {
        public QueryCheckEndPointParam(string sellerCode, string apiEndPoint)
        {
            SellerCode = sellerCode;
            ApiEndPoint = apiEndPoint;
        }
        public string SellerCode { get; set; }
        public string ApiEndPoint { get; set; }
    }
}
