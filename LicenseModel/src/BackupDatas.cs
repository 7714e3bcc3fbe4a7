/*
 * Request and response shapes for a backup-data listing: BackupDataParam adds DataParam and
 * WithinExpireDays to the name filter, and BackupDatasResult returns BackupDataDetail rows
 * alongside the members it inherits from PageInfo.
 */
using LicenseModel.Shared;
using System.Collections.Generic;
using static LicenseModel.Helpers.Utils;

namespace LicenseModel
{
    public class BackupDataParam : SortInfo
    {
        public string Name { get; set; }
        public string DataParam { get; set; }
        public int WithinExpireDays { get; set; }
        public int PgNo { get; set; }
    }
    public class BackupDatasResult : PageInfo
    {        
        public IEnumerable<BackupDataDetail> BackupDatasDetails { get; set; }        
    }
}
