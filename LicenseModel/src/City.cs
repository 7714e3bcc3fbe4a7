/*
 * Holds a city name with its region and country as plain strings.
 */
namespace LicenseModel
{
    public class City
    {
        public string name { get; set; }
        public string region { get; set; }
        public string country { get; set; }
    }
}
