/*
 * Request and response shapes for a backup-client listing: ClientsParam carries a name filter and
 * PgNo, and BackupClientsResult returns BackupClientsDetail rows.
 */
using LicenseModel.Shared;
using System.Collections.Generic;
using static LicenseModel.Helpers.Utils;

namespace LicenseModel
{
    public class ClientsParam : SortInfo
    {
        public string Name { get; set; }
        public int PgNo { get; set; }
    }
    public class BackupClientsResult : PageInfo
    {
        public IEnumerable<BackupClientsDetail> BackupClientsDetails { get; set; }
    }
}
