/*
 * Lists a cloud hosting service type; its 50-character limit matches ServiceType in the license
 * type and user models.
 */
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class CloudHostingServiceType
    {
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill service type.")]
        [StringLength(50, ErrorMessage = "service type too long (50 character limit).")]
        public string ServiceType { get; set; }
    }
}
