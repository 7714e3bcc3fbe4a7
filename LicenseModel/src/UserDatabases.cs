using System;
using System.ComponentModel.DataAnnotations;

namespace LicenseModel
{
    /// <summary>
    /// User of the cloud hosting service, keyed by the UserId text.
    /// </summary>
    public class Users
    {
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill user ID.")]
        [StringLength(100, ErrorMessage = "User ID too long (100 character limit).")]
        public string UserId { get; set; }
        [StringLength(100, ErrorMessage = "Name too long (100 character limit).")]
        public string Name { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// Hosted database of a user, paid for until PaidFor.
    /// </summary>
    public class UserDatabases
    {
        [PrimaryKey]
        [Required(ErrorMessage = "Please fill database name.")]
        [StringLength(100, ErrorMessage = "Database name too long (100 character limit).")]
        public string DbName { get; set; }
        [Required(ErrorMessage = "Please fill user ID.")]
        public string UserId { get; set; }
        public DateTime PaidFor { get; set; }
    }

    /// <summary>
    /// Hosted database with the name of the user who owns it.
    /// </summary>
    public class UserDatabaseDetail : UserDatabases
    {
        public string UserName { get; set; }
    }

    /// <summary>
    /// One visit of a seller's page.
    /// </summary>
    public class Visitor
    {
        [PrimaryKey]
        public Guid VisitorId { get; set; }
        public string SellerCode { get; set; }
        public DateTime Date { get; set; }
    }
}
