/*
 * Plain set of business details: business_name, businesstype, address, ph, email and logo, all
 * strings.
 */
namespace RalriVio.Models
{
  public class Business
  {
    public string business_name { get; set; }
    public string businesstype { get; set; }
    public string address { get; set; }
    public string ph { get; set; }
    public string email { get; set; }
    public string logo { get; set; }
  }
}
