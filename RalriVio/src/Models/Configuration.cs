/*
 * Holds a list of business name and url entries and a license string.
 */
using System.Collections.Generic;

namespace RalriVio.Models
{
  public class Configuration
  {
    public List<BusinessInfo> businesses { get; set; }
    public string license { get; set; }
  }
}
