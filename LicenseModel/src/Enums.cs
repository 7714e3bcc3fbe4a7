namespace LicenseModel
{
    /// <summary>
    /// Outcome of an action on the licence server.
    /// </summary>
    public enum Status
    {
        Fail = 0,
        Success = 1
    }

    /// <summary>
    /// Result code of a licence server response.
    /// </summary>
    public enum ResponseCode
    {
        Error = 0,
        Success = 1,
        UserNotFound = 2,
        UserNeedToVerify = 3
    }

    /// <summary>
    /// Route roots of the licence API controllers.
    /// </summary>
    public static class EndPoints
    {
        public const string Customer = "Customer";
        public const string CustomerRepo = "CustomerRepo";
        public const string Device = "Device";
        public const string DeviceWhiteList = "DeviceWhiteList";
        public const string Item = "Item";
        public const string ItemTag = "ItemTag";
        public const string KeyWord = "KeyWord";
        public const string License = "License";
        public const string LicenseType = "LicenseType";
    }
}
