/*
 * Holds saved filter settings in SQLite keyed by id: ids of the chosen customer, supplier, sale
 * person, warehouse, city and tags, a currid, a date range and stock options. The matching objects
 * beside them are not mapped, so only ids, currid and the plain values are stored.
 */
using System;

namespace RalriVio.Models
{
  public class FilterField
  {
    [SQLite.PrimaryKey]
    public Guid id { get; set; }
    public Guid customerid { get; set; }
    public Guid supplierid { get; set; }
    public Guid salepersonid { get; set; }
    public Guid warehouseid { get; set; }
    public string currid { get; set; }
    public Guid cityid { get; set; }
    public Guid sale_tagid { get; set; }
    public Guid purchase_tagid { get; set; }
    [SQLite.Ignore]
    public SalePerson sale_person { get; set; }
    [SQLite.Ignore]
    public SaleCustomerSync customer { get; set; }
    [SQLite.Ignore]
    public PurchaseSupplier supplier { get; set; }
    [SQLite.Ignore]
    public Warehouse warehouse { get; set; }
    [SQLite.Ignore]
    public Currency currency { get; set; }
    [SQLite.Ignore]
    public City city { get; set; }
    [SQLite.Ignore]
    public Tag sale_tag { get; set; }
    [SQLite.Ignore]
    public Tag purchase_tag { get; set; }
    public DateTime sdate { get; set; }
    public DateTime edate { get; set; }
    /// <summary>
    /// Nullable, unlike sdate and edate, so it can be left unset.
    /// </summary>
    public DateTime? stockbalancedate { get; set; }
    public string stockadjtype { get; set; }
    public bool isdatefilter { get; set; }    
  }
}
