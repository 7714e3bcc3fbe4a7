/*
 * Describes a customer with a required name and business, optional contact details and user key,
 * and the repos that belong to it. CustomerDetail adds a repo count and a nested list of further
 * details.
 */
using LicenseModel.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class Customer
    {
        [PrimaryKey]
        public Guid CusId { get; set; }
        [Required(ErrorMessage = "Please fill name.")]
        [StringLength(50, ErrorMessage = "Name too long (50 character limit).")]
        public string Name { get; set; }
        [Required(ErrorMessage = "Please fill business.")]
        [StringLength(50, ErrorMessage = "Business too long (50 character limit).")]
        public string Business { get; set; }
        [StringLength(50, ErrorMessage = "City too long (50 character limit).")]
        public string City { get; set; }
        [StringLength(200, ErrorMessage = "Address too long (200 character limit).")]
        public string Address { get; set; }
        [StringLength(50, ErrorMessage = "Phone number too long (50 character limit).")]
        public string Phone { get; set; }
        [StringLength(50, ErrorMessage = "User key too long (50 character limit).")]
        public string UserKey { get; set; }
        /// <summary>
        /// CreatedAt is nullable, unlike CustomerRepo.CreatedAt, so a customer can exist without a
        /// creation time.
        /// </summary>
        [UpdateIgnore]
        public DateTime? CreatedAt { get; set; }
        /// <summary>
        /// Holds the repos tied to this customer through CustomerRepo.CusId.
        /// </summary>
        [Ignore]
        public IEnumerable<CustomerRepo> CustomerRepos { get; set; }
    }

    public class CustomerDetail : Customer
    {
        public int RepoCount { get; set; }
        /// <summary>
        /// Holds further CustomerDetail objects of the same type, so the structure can nest to any
        /// depth.
        /// </summary>
        public IEnumerable<CustomerDetail> CustomerDetails { get; set; }
    }
}
