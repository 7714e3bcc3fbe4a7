/*
 * Referencer record with contact and location fields; ReferralId carries PrimaryKey, and no other
 * field has a validation attribute.
 */
namespace LicenseModel
{
    public class Referencer
    {
        [PrimaryKey]
        public string ReferralId { get; set; }
        public string Name { get; set; }
        public string Business { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
    }
}
