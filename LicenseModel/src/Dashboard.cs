/*
 * Collects counts for a summary view: backup clients and data, cloud hosting users, buyers,
 * sellers, license types and devices. It also holds three nested groups for cloud sync, retail
 * licenses and database hosting. Each count is a plain int defaulting to 0, and each nested group
 * is null until set.
 */
namespace LicenseModel
{
    public class Dashboard
    {
        public int TotalBackupClientUser { get; set; }
        public int ActiveBackupData { get; set; }
        public int InActiveBackupData { get; set; }
        /// <summary>
        /// Active, inactive and expired are separate counters; nothing here keeps them summing to a
        /// total.
        /// </summary>
        public int ExpiredBackupData { get; set; }

        public int TotalCloudHostingUser { get; set; }
        public int ActiveCloudHosting { get; set; }
        public int InActiveCloudHosting { get; set; }
        public int ExpiredCloudHosting { get; set; }

        public int ActiveBuyers { get; set; }
        public int InActiveBuyers { get; set; }

        public int ActiveSellers { get; set; }
        public int InActiveSellers { get; set; }

        public int TotalLicenseType { get; set; }
        public int TotalDevice { get; set; }

        public CloudSync CloudSync { get; set; }

        public VALNOTECRetailLicense VALNOTECRetailLicense { get; set; }
        public DatabaseHosting DatabaseHosting { get; set; }
    }

    public class CloudSync
    {
        public int TotalCloudSyncCustomer { get; set; }
        public int ActiveRepository { get; set; }
        public int InActiveRepository { get; set; }
    }

    public class VALNOTECRetailLicense
    {
        public int TotalLicense { get; set; }
        public int RegisterDevice { get; set; }
    }

    public class DatabaseHosting
    {
        public int TotalDatabaseHostingUser { get; set; }
        public int ActiveDatabaseHosting { get; set; }
        public int InActiveDatabaseHosting { get; set; }
        public int ExpiredDatabaseHosting { get; set; }
    }

    /// <summary>
    /// Dashboard does not reference this type; it pairs a license type with its registered device
    /// count.
    /// </summary>
    public class SoftwareLicense
    {
        public string LicenseType { get; set; }
        public int RegisterDevice { get; set; }
    }

}
