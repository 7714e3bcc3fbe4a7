/*
 * Describes one backup job for a client: the database to back up, its credentials, a schedule hour
 * and minute, and the outcome of the last run. ClientId matches BackupClient.ClientId by name and
 * type, and BackupDataDetail extends the job with a nullable remaining-day count.
 */
using LicenseModel.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class BackupData
    {
        [PrimaryKey]
        [UpdateIgnore]
        public Guid DataId { get; set; }
        public Guid ClientId { get; set; }
        [Required(ErrorMessage = "Please fill data type.")]
        [StringLength(10, ErrorMessage = "Data type too long (10 character limit).")]
        public string DataType { get; set; }
        [Required(ErrorMessage = "Please fill database instance.")]
        [StringLength(50, ErrorMessage = "Database instance too long (50 character limit).")]
        public string DbInstance { get; set; }
        [Required(ErrorMessage = "Please fill database user.")]
        [StringLength(50, ErrorMessage = "Database user too long (50 character limit).")]
        public string DbUser { get; set; }
        [Required(ErrorMessage = "Please fill database password.")]
        [StringLength(50, ErrorMessage = "Database password too long (50 character limit).")]
        public string DbPwd { get; set; }
        [Required(ErrorMessage = "Please fill data name.")]
        [StringLength(50, ErrorMessage = "Data name too long (50 character limit).")]
        public string DataName { get; set; }
        public bool Inactive { get; set; }
        /// <summary>
        /// Hour and minute carry no range attribute, so validation accepts any int, for example 25
        /// or -1.
        /// </summary>
        public int BackupScheduleHour { get; set; }
        public int BackupScheduleMinute { get; set; }
        /// <summary>
        /// LastBackupAt is nullable and has no Required attribute, like the LastBackup strings
        /// below, so all four may stay null. StringLength only limits non-null values, so a
        /// 501-character message fails while a null one passes.
        /// </summary>
        public DateTime? LastBackupAt { get; set; }
        [StringLength(15, ErrorMessage = "LastBackupStatus too long (15 character limit).")]
        public string LastBackupStatus { get; set; }
        [StringLength(500, ErrorMessage = "LastBackupMessage too long (500 character limit).")]
        public string LastBackupMessage { get; set; }
        [StringLength(500, ErrorMessage = "LastBackupURL too long (500 character limit).")]
        public string LastBackupURL { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime PaidFor { get; set; }
        [Ignore]
        public BackupClient BackupClient { get; set; }
    }

    /// <summary>
    /// Adds DataRemainingDay, which is nullable so it can be absent rather than zero.
    /// </summary>
    public class BackupDataDetail : BackupData
    {
        public int? DataRemainingDay { get; set; }
    }
}
