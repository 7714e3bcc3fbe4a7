/*
 * Software download record: softwareId is required and capped at 50 characters, name and version
 * at 50, and download name and link at 255, while description and the nullable downloadCount have
 * no rule.
 */
using LicenseModel.Attributes;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class SoftwareDownload
    {        
        /// <summary>
        /// Required rejects an empty or whitespace softwareId, and StringLength rejects one of 51
        /// characters or more.
        /// </summary>
        [PrimaryKey]        
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill software ID.")]
        [StringLength(50, ErrorMessage = "Software ID too long (50 character limit).")]
        public string softwareId { get; set; }
        [StringLength(50, ErrorMessage = "Name too long (50 character limit).")]
        public string softwareName { get; set; }
        [StringLength(50, ErrorMessage = "Software version too long (50 character limit).")]
        public string softwareVersion { get; set; }
        public string description { get; set; }
        [StringLength(255, ErrorMessage = "Download name too long (255 character limit).")]
        public string downloadName { get; set; }
        [StringLength(255, ErrorMessage = "Download link too long (255 character limit).")]
        public string downloadLink { get; set; }
        public int? downloadCount { get; set; }
    }
}
