/*
 * Describes a backup client and the backup data entries that belong to it, with data annotation
 * attributes setting the validation limits. BackupClientsDetail extends the client with a count of
 * its backup data rows.
 */
using LicenseModel.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class BackupClient
    {
        /// <summary>
        /// Starts BackupDatas as an empty array, so enumerating a new client yields zero entries
        /// instead of throwing on null.
        /// </summary>
        public BackupClient()
        {
            this.BackupDatas = new BackupDataDetail[] { };
        }
        [PrimaryKey]
        [UpdateIgnore]
        public Guid ClientId { get; set; }
        [Required(ErrorMessage = "Please fill business.")]
        [StringLength(50, ErrorMessage = "Business too long (50 character limit).")]
        public string Business { get; set; }
        [Required(ErrorMessage = "Please fill name.")]
        [StringLength(50, ErrorMessage = "Name too long (50 character limit).")]
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        [Required(ErrorMessage = "Please fill phone no.")]
        [StringLength(50, ErrorMessage = "Phone no too long (50 character limit).")]
        public string Phone { get; set; }
        [Required]
        [Email(ErrorMessage = "Email invalid.")]
        [StringLength(50, ErrorMessage = "Email too long (50 character limit).")]
        public string Email { get; set; }
        public bool Inactive { get; set; }
        public DateTime LastAccessAt { get; set; }
        [Ignore]
        public IEnumerable<BackupDataDetail> BackupDatas { get; set; }
    }

    /// <summary>
    /// Adds a BackupDataCount alongside the inherited client fields.
    /// </summary>
    public class BackupClientsDetail : BackupClient
    {
        public int BackupDataCount { get; set; }
    }
}
