/*
 * Tag record with a required Name of at most 50 characters, keyed by TagId and linked to a
 * GroupId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class Tag
    {
        [PrimaryKey]
        public Guid TagId { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please fill Name.")]
        [StringLength(50, ErrorMessage = "Name too long (50 character limit).")]
        public string Name { get; set; }
        public Guid GroupId { get; set; }        
    }
}
