using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// Line types of a credit note.
    /// </summary>
    public static class FormData
    {
        public static class SaleInfos
        {
            public static class CNoteType
            {
                public const string on_item = "on_item";
            }
        }
    }

    /// <summary>
    /// Licence types of the cloud hosting service.
    /// </summary>
    public static class CloudService
    {
        public static class CloudHostLicenseType
        {
            public const string VIET = "VIET";
        }
    }

    /// <summary>
    /// Delivery statuses in the order a delivery goes through them; the first is a new
    /// delivery's status.
    /// </summary>
    public static class DeliverInterface
    {
        public static class DeliveryInterface
        {
            public static readonly IDictionary<string, string> StatusTypes = new SortedList<string, string>
            {
                { "A", "Pending" },
                { "B", "On the way" },
                { "C", "Delivered" },
                { "D", "Returned" }
            };
        }
    }

    /// <summary>
    /// Kinds of cached dashboard values.
    /// </summary>
    public static class DashboardType
    {
        public const string Product = "Product";
    }
}

namespace Model.AccessInterface
{
    /// <summary>
    /// Account types.
    /// </summary>
    public static class AccessInterface
    {
        public const string ACC_TYPE_GENERAL = "G";
    }
}
