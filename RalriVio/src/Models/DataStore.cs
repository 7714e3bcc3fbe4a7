/*
 * Stores key/value rows in SQLite: DataStore and PrinterDataStore each keep a string data value
 * under a string dataId primary key, and DataId lists the key strings. Keeping printer entries in
 * their own class gives them a separate table, as sqlite-net names a table after its class by
 * default.
 */
using System;

namespace RalriVio.Models
{
  public class DataStore
  {
    [SQLite.PrimaryKey]
    public string dataId { get; set; }
    public string data { get; set; }
  }

  public class PrinterDataStore
  {
    [SQLite.PrimaryKey]
    public string dataId { get; set; }
    public string data { get; set; }
  }

  public class DataId
  {
    /// <summary>
    /// The stored text of each key is what counts, not the member name; a saved row stays under its
    /// old text, so changing a value here stops it matching that row.
    /// </summary>
    public const String AppId = "AppId";
    public const String ShouldResyncInLogin = "ShouldResyncInLogin";
    public const String CloudStorageUse = "CloudStorageUse";
    public const String UserId = "UserId";
    public const String DefaultRoute = "DefaultRoute";
    public const string Business = "Business";
    public const String CurrentBusiness = "CurrentBusiness";
    public const String PrinterSettings = "PrinterSettings";
    public const String BluetoothPrinter = "BluetoothPrinter";
    public const String BluetoothPaperWidth = "BluetoothPaperWidth";
    public const String PrinterOption = "PrinterOption";
    public const String ServerPaperSize = "ServerPaperSize";
    /// <summary>
    /// Member Language stores the text SystemLanguage.
    /// </summary>
    public const String Language = "SystemLanguage";
    public const String PrinterCommand = "PrinterCommand";
    public const String CopyCount = "CopyCount";
    public const String AppVersion = "AppVersion";
    public const string SignalrStatus = "SignalrStatus";
    public const String CurrentUserAccounts = "CurrentUserAccounts";
    public const String CurrentUserWarehouses = "CurrentUserWarehouses";
    public const String CurrentUserRoutes = "CurrentUserRoutes";
    public const String CurrentUserBranches = "CurrentUserBranches";
    public const String DataDamage = "DataDamage";
    public const String SyncAt = "SyncAt";
  }
}
