/*
 * Describes a repository belonging to a customer, with its own key, name, repo key, software and
 * an optional SMS limit. CustomerRepoDetail adds the owning customer and an expiry record that
 * shares the repo's RepoId.
 */
using LicenseModel.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    public class CustomerRepo
    {
        /// <summary>
        /// CusId is not part of the key; it matches Customer.CusId by name and type.
        /// </summary>
        public Guid CusId { get; set; }
        [PrimaryKey]
        [UpdateIgnore]
        public Guid RepoId { get; set; }
        [Required(ErrorMessage = "Please fill repo name.")]
        [StringLength(50, ErrorMessage = "Repo name too long (50 character limit).")]
        public string Name { get; set; }
        [Required(ErrorMessage = "Please fill repo key.")]
        [StringLength(50, ErrorMessage = "Repo key too long (50 character limit).")]
        public string RepoKey { get; set; }
        [UpdateIgnore]
        public DateTime CreatedAt { get; set; }
        public bool InService { get; set; }
        [Required(ErrorMessage = "Please choose software.")]
        [StringLength(50, ErrorMessage = "Software too long (50 character limit).")]
        public string Software { get; set; }
        /// <summary>
        /// SMS_Limit is nullable, so a repo may have no SMS limit set.
        /// </summary>
        public int? SMS_Limit { get; set; }
    }

    public class CustomerRepoDetail : CustomerRepo
    {
        public Customer Customer { get; set; }
        public CustomerRepoExpireDate CustomerRepoExpireDate { get; set; }

    }

    public class CustomerRepoExpireDate
    {
        public Guid RepoId { get; set; }
        /// <summary>
        /// Both values are nullable, so a repo can have no known expiry.
        /// </summary>
        public int? RemainingDay { get; set; }
        public DateTime? ExpireDate { get; set; }
    }
}
