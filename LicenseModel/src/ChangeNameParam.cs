/*
 * Pairs a LoginId with the new Name for a rename request.
 */
namespace LicenseModel
{
    public class ChangeNameParam
    {        
        public string LoginId { get; set; }
        public string Name { get; set; }        
    }
}
