/*
 * OldBusinessInfo is a SQLite row keyed by bid; BusinessInfo holds only a name and url pair.
 */
using System;

namespace RalriVio.Models
{
  public class OldBusinessInfo
  {
    [SQLite.PrimaryKey]
    public Guid bid { get; set; }
    public string bname { get; set; }
    public string ipaddress { get; set; }
  }

  public class BusinessInfo
  {
    public string name { get; set; }
    public string url { get; set; }
  }
}
