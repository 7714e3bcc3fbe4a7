/*
 * Static helpers shared across the app. They cover JSON cloning and parsing, hashing, display-name
 * building, printer setup and printing, and loading server program options into Options.options.
 * They also cover currency lookups, local file storage under LocalApplicationData, blob upload and
 * download, saving and printing credit payments, connectivity checks, URL normalisation and
 * permission checks. Most methods read or write shared state in Variables, such as
 * PrinterSettings, CurrentUser, the cached connectivity flags and the semaphore, or in
 * Options.options. InitializeSystemOption must run before code that reads those options, such as
 * OrderCustomerData (ClsOt) and UploadToBlob (ValnotecHM). Local files go into a folder chosen by
 * file extension through GetFolderNameByFileExtension, and the save, get and delete helpers depend
 * on that same mapping to find one another's files.
 */
using APIAccess;
using Plugin.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using RalriVio.Controls;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using AzureBlobHelper;
using RalriVio.Helpers;
using RalriVio.Views;
using Rg.Plugins.Popup.Services;
using DataAccess = RalriVio.DataAccess;
using ServerAccess = APIAccess;
using static System.Environment;
using RalriVio.ViewModels;

namespace RalriVio.Globals
{
	public class Functions
	{
		/// <summary>
		/// Deep copy made by serialising to JSON and reading it back, so only members that
		/// JsonHelper serialises reach the copy, and the result shares no references with the
		/// source.
		/// </summary>
		public static T CloneObj<T>(T obj)
		{
			return JsonHelper.Deserialize<T>(JsonHelper.Serialize(obj));
		}

		/// <summary>
		/// Same JSON round trip, but the target type may differ from the source, so this doubles as
		/// a conversion between types whose JSON member names match.
		/// </summary>
		public static T CloneObj<T>(object obj)
		{
			return JsonHelper.Deserialize<T>(JsonHelper.Serialize(obj));
		}

		public static T ConvertObj<T>(string data)
		{
			return JsonHelper.Deserialize<T>(data);
		}

		/// <summary>
		/// Each optional part is added only when it has visible text. For example, ("Soap", "Box",
		/// "Red", "") gives "Soap/Box, Red", and ("Soap", null, null, "L") gives "Soap, L".
		/// </summary>
		public static string GenerateItemName(string name, string unit, string color, string size)
		{
			return name + (string.IsNullOrWhiteSpace(unit) ? "" : "/" + unit) +
				(string.IsNullOrWhiteSpace(color) ? "" : ", " + color) +
				(string.IsNullOrWhiteSpace(size) ? "" : ", " + size);
		}

		/// <summary>
		/// ("G1", "Drinks") gives "G1 - Drinks". A blank code drops the prefix and gives just
		/// "Drinks".
		/// </summary>
		public static string GenerateItemGroupName(string code, string group_name)
		{
			return (string.IsNullOrWhiteSpace(code) ? "" : code + " - ") + group_name;
		}

		public static string GenerateExpenseGroupName(string code, string group_name, string typeofgroup)
		{
			// The part in brackets is the name of the first entry in _default_expense_type whose
			// id equals typeofgroup. With no match, the null name becomes empty text, leaving "G1
			// - Rent ()".
			return (string.IsNullOrWhiteSpace(code) ? "" : code + " - ") + group_name + " (" + Model.variables._default_expense_type.FirstOrDefault(d => d.id == typeofgroup)?.name + ")";
		}

		/// <summary>
		/// SHA-1 over the UTF-8 bytes, returned as Base64. The 20-byte digest always encodes to a
		/// 28-character string.
		/// </summary>
		public static String GenerateHash(String source)
		{
			Byte[] sourceBytes = Encoding.UTF8.GetBytes(source);
			var replacedBytes = new SHA1CryptoServiceProvider().ComputeHash(sourceBytes);
			return Convert.ToBase64String(replacedBytes);
		}

		/// <summary>
		/// SHA-256 digest of the UTF-8 bytes, always 32 bytes long. The using block disposes the
		/// algorithm instance after each call.
		/// </summary>
		public static byte[] GetHash(string inputString)
		{
			using (HashAlgorithm algorithm = SHA256.Create())
				return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
		}

		/// <summary>
		/// Renders the SHA-256 digest as upper-case hex with two characters per byte ("X2"), so
		/// every result is 64 characters long, e.g. a byte of 10 becomes "0A".
		/// </summary>
		public static string GetHashString(string inputString)
		{
			StringBuilder str = new StringBuilder();
			foreach (byte b in GetHash(inputString))
				str.Append(b.ToString("X2"));
			return str.ToString();
		}

		/// <summary>
		/// Checks only the outer shape after trimming, such as "{...}" or "[...]", and does not
		/// parse the content. A null input throws at Trim.
		/// </summary>
		public static bool IsJsonString(string input)
		{
			input = input.Trim();
			return input.StartsWith("{") && input.EndsWith("}")
				   || input.StartsWith("[") && input.EndsWith("]");
		}

		/// <summary>
		/// True when any char is above 255, i.e. outside the Latin-1 range. "café" gives false (é
		/// is 233), while "Ω" (937) gives true.
		/// </summary>
		public static bool IsContainUnicodeCharacter(string input)
		{
			return input.Any(c => c > 255);
		}

		/// <summary>
		/// Blank or whitespace input gives default(T), i.e. 0 for int or null for classes. Value
		/// types and strings go through Convert.ChangeType, so ParseValue&lt;int&gt;("42") returns
		/// 42. Other types are deserialised only when the text looks like JSON, and anything else
		/// throws.
		/// </summary>
		public static T ParseValue<T>(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return default(T);

			if (typeof(T).IsValueType || typeof(T).IsPrimitive || typeof(T) == typeof(string))
			{
				// it's primitive type
				return (T)Convert.ChangeType(value, typeof(T));
			}
			else if (IsJsonString(value)) // it's model object.
			{
				return JsonHelper.Deserialize<T>(value);
			}

			throw new Exception($"Value could not convert to '{typeof(T).Name}'.");
		}

		public static System.String GetCurrentIPAddress()
		{
			// Interfaces are scanned in the order the OS reports them, so on a device with both
			// Wi-Fi and Ethernet the result depends on that order.
			foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
				{
					foreach (UnicastIPAddressInformation ip in netInterface.GetIPProperties().UnicastAddresses)
					{
						// Only DNS-eligible IPv4 addresses on Wi-Fi or Ethernet count. The first
						// match wins, and null means none was found.
						// (DNS-eligible as Android reports it: not a 169.254 link-local address; .NET on Linux has no IsDnsEligible)
						if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !(ip.Address.GetAddressBytes()[0] == 169 && ip.Address.GetAddressBytes()[1] == 254))
						{
							return ip.Address.ToString();
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Checks the status without prompting the user. Only Granted counts as true, so Denied,
		/// Restricted and Unknown all give false.
		/// </summary>
		public static async Task<bool> CheckPermissionStatus<TPermission>() where TPermission : Permissions.BasePermission, new()
		{
			var status = await Permissions.CheckStatusAsync<TPermission>();
			return status == Xamarin.Essentials.PermissionStatus.Granted;
		}

		/// <summary>
		/// Prompts when the platform allows it. The result is true only for Granted.
		/// </summary>
		public static async Task<bool> RequestPermission<TPermission>() where TPermission : Permissions.BasePermission, new()
		{
			var status = await Permissions.RequestAsync<TPermission>();
			return status == Xamarin.Essentials.PermissionStatus.Granted;
		}

		public static Task<bool> CheckPrinterOption()
		{
			// The returned task completes later, when the popup page disappears, not when this
			// method returns. The caller waits in this way until the user leaves the settings
			// popup.
			var tcs = new TaskCompletionSource<bool>();
			// The settings popup opens when there are no settings at all, or when the VALNOTEC
			// service is set up without a Bluetooth printer or a Wifi address.
			if (Variables.PrinterSettings == null ||
				(Variables.PrinterSettings.printing_service == "VALNOTEC Print Service" && Variables.PrinterSettings.printer_type == "Bluetooth" && (Variables.PrinterSettings.selected_printer == null || Variables.PrinterSettings.selected_printer.Name == "None")) ||
				(Variables.PrinterSettings.printing_service == "VALNOTEC Print Service" && Variables.PrinterSettings.printer_type == "Wifi" && string.IsNullOrWhiteSpace(Variables.PrinterSettings.ip_address)))
			{
				// PushAsync is not awaited, so this catch only sees exceptions thrown while the
				// page is created or the push starts.
				try
				{
					var page = new PrinterSettingsPage();
					// Closing the popup always reports true, even if the user leaves the settings
					// incomplete. Callers get back control and do not get confirmation that the
					// settings are valid.
					page.Disappearing += (sd, er) => tcs.TrySetResult(true);
					PopupNavigation.Instance.PushAsync(page, false);
				}
				catch (Exception ex)
				{
					AlertDialog.ShowErrorDialog(ex.Message);
					tcs.TrySetResult(false);
				}
			}
			else
				tcs.TrySetResult(true);
			return tcs.Task;
		}

		public static int GetPaperWidthByPrintPaperSize()
		{
			// A missing PrinterSettings (null) falls through to the default like any unknown size.
			// The values are returned as they stand, e.g. "80 mm" gives 330 and anything unlisted
			// gives 302.
			switch (Variables.PrinterSettings?.paper_size)
			{
				case "100 mm": return 450;
				case "80 mm": return 330;
				case "58 mm": return 230;
				case "A5": return 590;
				case "A4": return 800;
				default: return 302;
			}
		}

		public static int GetPaperHeightByPrintPaperSize()
		{
			// Only A5 and A4 have their own heights, and every roll size and unknown value shares
			// the 793 default, the same as A5.
			switch (Variables.PrinterSettings?.paper_size)
			{
				case "A5": return 793;
				case "A4": return 1122;
				default: return 793;
			}
		}

		/// <summary>
		/// Picks the Bluetooth device address or the Wifi IP depending on printer_type. Any other
		/// type gives an empty string. PrinterSettings must be non-null here, and for Bluetooth so
		/// must selected_printer.
		/// </summary>
		public static string GetPrintAddressByPrintType()
		{
			string address = "";
			if (Variables.PrinterSettings.printer_type == "Bluetooth")
				address = Variables.PrinterSettings.selected_printer.Address;
			else if (Variables.PrinterSettings.printer_type == "Wifi")
				address = Variables.PrinterSettings.ip_address;
			return address;
		}

		/// <summary>
		/// Sends the file to the platform IPrintService. The direct print service needs a target
		/// address, chosen the same way as in GetPrintAddressByPrintType. The Android Print Service
		/// only gets the path. Any other service value prints nothing and returns false.
		/// </summary>
		public static async Task<bool> Print(string path)
		{
			if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
			{
				string address = "";
				if (Variables.PrinterSettings.printer_type == "Bluetooth")
					address = Variables.PrinterSettings.selected_printer.Address;
				else if (Variables.PrinterSettings.printer_type == "Wifi")
					address = Variables.PrinterSettings.ip_address;
				return DependencyService.Get<IPrintService>().Print(address, path);
			}
			else if (Variables.PrinterSettings.printing_service == "Android Print Service")
			{
				return await DependencyService.Get<IPrintService>().PrintPdf(path);
			}
			return false;
		}

		/// <summary>
		/// With the direct service the caller's message is shown. With the Android Print Service a
		/// fixed message is shown instead of the caller's text. Any other service shows nothing.
		/// </summary>
		public static void ShowToastForAndroidNotPrint(string toast)
		{
			if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
			{
				DependencyService.Get<IToast>().LongAlert(toast);
			}
			else if (Variables.PrinterSettings.printing_service == "Android Print Service")
			{
				DependencyService.Get<IToast>().LongAlert(AppResources.AndroidNotPrint);
			}
		}

		/// <summary>
		/// Copies server program options into the shared Options.options and builds the decimal
		/// format strings from currency data. It returns true on success. On failure an error
		/// dialog is shown, false is returned, and the fields already assigned keep their new
		/// values.
		/// </summary>
		public static async Task<bool> InitializeSystemOption()
		{
			try
			{
				var ProgramOptions = await DataManager.GetProgramOptions();

				// ClsOt stays text because OrderCustomerData switches on it. A missing option
				// falls back to "ID".
				Options.options.ClsOt = ProgramOptions.Find(x => x.optionid == "CLSOT")?.value ?? "ID";
				// Each flag is true only when its option exists and its value equals "true" in any
				// letter case. A missing option or any other text, e.g. "1" or "yes", gives false.
				Options.options.MsBsm = ProgramOptions.Find(x => x.optionid == "MSBSM")?.value?.ToLower() == "true";
				Options.options.MsCs = ProgramOptions.Find(x => x.optionid == "MSCS")?.value?.ToLower() == "true";
				Options.options.MsSms = ProgramOptions.Find(x => x.optionid == "MSSMS")?.value?.ToLower() == "true";
				Options.options.MsSps = ProgramOptions.Find(x => x.optionid == "MSSPS")?.value?.ToLower() == "true";
				Options.options.MsSsb = ProgramOptions.Find(x => x.optionid == "MSSSB")?.value?.ToLower() == "true";
				Options.options.SiiMa = ProgramOptions.Find(x => x.optionid == "SIIMA")?.value?.ToLower() == "true";
				Options.options.AtSdc = ProgramOptions.Find(x => x.optionid == "ATSDC")?.value?.ToLower() == "true";
				Options.options.SqfSI = ProgramOptions.Find(x => x.optionid == "SQFSI")?.value?.ToLower() == "true";
				Options.options.ATSFM = ProgramOptions.Find(x => x.optionid == "ATSFM")?.value?.ToLower() == "true";
				Options.options.IIUBC = ProgramOptions.Find(x => x.optionid == "IIUBC")?.value?.ToLower() == "true";
				Options.options.IIUBR = ProgramOptions.Find(x => x.optionid == "IIUBR")?.value?.ToLower() == "true";
				Options.options.IIUCO = ProgramOptions.Find(x => x.optionid == "IIUCO")?.value?.ToLower() == "true";
				Options.options.IIUSZ = ProgramOptions.Find(x => x.optionid == "IIUSZ")?.value?.ToLower() == "true";
				Options.options.ATIMD = ProgramOptions.Find(x => x.optionid == "ATIMD")?.value?.ToLower() == "true";
				Options.options.ISMCM = ProgramOptions.Find(x => x.optionid == "ISMCM")?.value?.ToLower() == "true";
				Options.options.ATSOS = ProgramOptions.Find(x => x.optionid == "ATSOS")?.value?.ToLower() == "true";
				Options.options.SPTIN = ProgramOptions.Find(x => x.optionid == "SPTIN")?.value?.ToLower() == "true";
				Options.options.SQEFM = ProgramOptions.Find(x => x.optionid == "SQEFM")?.value?.ToLower() == "true";
				Options.options.UPQSV = ProgramOptions.Find(x => x.optionid == "UPQSV")?.value?.ToLower() == "true";
				Options.options.SRCSD = ProgramOptions.Find(x => x.optionid == "SRCSD")?.value?.ToLower() == "true";
				Options.options.UPQPV = ProgramOptions.Find(x => x.optionid == "UPQPV")?.value?.ToLower() == "true";
				Options.options.UDPPV = ProgramOptions.Find(x => x.optionid == "UDPPV")?.value?.ToLower() == "true";
				Options.options.UCDIP = ProgramOptions.Find(x => x.optionid == "UCDIP")?.value?.ToLower() == "true";
				Options.options.DRSAP = ProgramOptions.Find(x => x.optionid == "DRSAP")?.value?.ToLower() == "true";
				Options.options.SRCPD = ProgramOptions.Find(x => x.optionid == "SRCPD")?.value?.ToLower() == "true";
				Options.options.LCBAK = ProgramOptions.Find(x => x.optionid == "LCBAK")?.value?.ToLower() == "true";
				Options.options.LCCDY = ProgramOptions.Find(x => x.optionid == "LCCDY")?.value?.ToLower() == "true";
				Options.options.LCCLE = ProgramOptions.Find(x => x.optionid == "LCCLE")?.value?.ToLower() == "true";
				Options.options.LCCOT = ProgramOptions.Find(x => x.optionid == "LCCOT")?.value?.ToLower() == "true";
				Options.options.LCFR1 = ProgramOptions.Find(x => x.optionid == "LCFR1")?.value?.ToLower() == "true";
				Options.options.LCFR2 = ProgramOptions.Find(x => x.optionid == "LCFR2")?.value?.ToLower() == "true";
				Options.options.LCINT = ProgramOptions.Find(x => x.optionid == "LCINT")?.value?.ToLower() == "true";
				Options.options.LCLAB = ProgramOptions.Find(x => x.optionid == "LCLAB")?.value?.ToLower() == "true";
				Options.options.LCLIC = ProgramOptions.Find(x => x.optionid == "LCLIC")?.value?.ToLower() == "true";
				Options.options.LCLOA = ProgramOptions.Find(x => x.optionid == "LCLOA")?.value?.ToLower() == "true";
				Options.options.LCOTC = ProgramOptions.Find(x => x.optionid == "LCOTC")?.value?.ToLower() == "true";
				Options.options.SLPLC = ProgramOptions.Find(x => x.optionid == "SLPLC")?.value?.ToLower() == "true";
				Options.options.ATTOS = ProgramOptions.Find(x => x.optionid == "ATTOS")?.value?.ToLower() == "true";
				Options.options.ATPOS = ProgramOptions.Find(x => x.optionid == "ATPOS")?.value?.ToLower() == "true";
				// Text options keep their raw value, with a fallback when the option is missing.
				// UploadToBlob compares ValnotecHM against "On-Premise".
				Options.options.ValnotecHM = ProgramOptions.Find(x => x.optionid == "EBSHM")?.value ?? "Cloud";
				Options.options.SBOIS = ProgramOptions.Find(x => x.optionid == "SBOIS")?.value ?? "A";

				// The chained assignment sets both the shared default currency id and the RCURR
				// option to the same value.
				Variables.DefaultCurrencyId = Options.options.RCURR = ProgramOptions.Find(x => x.optionid == "RCURR")?.value ?? "MMK";
				Options.options.TaxPs = Convert.ToDecimal(ProgramOptions.Find(x => x.optionid == "TAXPS")?.value ?? "0");
				var SDec = Options.options.SDECP = Convert.ToInt32(ProgramOptions.Find(x => x.optionid == "SDECP")?.value ?? "0");
				var QtFormat = Model.functions.GetCurrencyFormat(SDec);
				// The doubled braces produce a composite format such as "{0:<format>}", ready for
				// string.Format with the quantity as argument 0.
				Options.options.QtDecFormat = $"{{0:{QtFormat}}}";

				// Currency formats use the decimal places of the default currency. If that
				// currency is not in the list, 0 places are used.
				var currencies = await DataManager.GetCurrencies();
				var DefCur = currencies.FirstOrDefault(c => c.currid == Variables.DefaultCurrencyId);
				var TxDec = DefCur?.dec_place ?? 0;
				// Transaction and selling-price formats share one string, and the discount format
				// is built from the same decimal places. Only the discount-percent format uses its
				// own Variables.DiscountPercentDecPlace.
				Options.options.TxDecFormat = Options.options.SpDecFormat = $"{{0:{Model.functions.GetCurrencyFormat(TxDec)}}}";
				Options.options.DcDecFormat = $"{{0:{Model.functions.GetCurrencyFormat(TxDec)}}}";
				Options.options.DcPercentDecFormat = $"{{0:{Model.functions.GetCurrencyFormat(Variables.DiscountPercentDecPlace)}}}";
				return true;
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
			}
			return false;
		}

		/// <summary>
		/// These three lookups read the cached DataManager.Currencies list. An unknown id gives 0
		/// decimal places, a rate of 1 and a sorting of 0, so callers never see a null.
		/// </summary>
		public static int GetDecimalPlace(string currid)
		{
			var currency = DataManager.Currencies.Find(c => c.currid == currid);
			var decimalPlace = currency?.dec_place ?? 0;
			return decimalPlace;
		}

		public static decimal GetCurrencyRate(string currid)
		{
			var currency = DataManager.Currencies.Find(c => c.currid == currid);
			var rate = currency?.rate ?? 1;
			return rate;
		}

		public static int GetCurrencySorting(string currid)
		{
			var currency = DataManager.Currencies.Find(c => c.currid == currid);
			var sorting = currency?.sorting ?? 0;
			return sorting;
		}

		/// <summary>
		/// Formats the number with the currency format for dec_place. A non-empty currid is added
		/// after one space, e.g. a suffix of " USD", and a null or empty currid adds nothing.
		/// </summary>
		public static string GetNumberFormattedString(decimal price, int dec_place, string currid = null)
		{
			var priceFormat = Model.functions.GetCurrencyFormat(dec_place);
			var currIdDesc = string.IsNullOrEmpty(currid) ? "" : " " + currid;
			return price.ToString(priceFormat) + currIdDesc;
		}

		/// <summary>
		/// Returns a composite format such as "{0:&lt;format&gt;}" built from the currency's
		/// decimal places. An unknown currency uses 0 places.
		/// </summary>
		public static string GetDecFormat(string currid)
		{
			return $"{{0:{Model.functions.GetCurrencyFormat(GetDecimalPlace(currid))}}}";
		}

		/// <summary>
		/// The option text is normalised by removing spaces and lower-casing, so "Sort No" matches
		/// "sortno". An unmatched value returns the list in its original order. ClsOt must have
		/// been set by InitializeSystemOption first.
		/// </summary>
		public static List<SaleCustomerSync> OrderCustomerData(List<SaleCustomerSync> saleCustomers)
		{
			switch (Options.options.ClsOt.Replace(" ", "").ToLower())
			{
				case "id":
					saleCustomers = saleCustomers.OrderBy(l => l.customer_ref_id).ToList();
					break;
				case "name":
					saleCustomers = saleCustomers.OrderBy(l => l.name).ToList();
					break;
				case "sortno":
					saleCustomers = saleCustomers.OrderBy(l => l.sortno).ToList();
					break;
				case "location":
					// "location" sorts by the miles value on each customer, nearest first.
					saleCustomers = saleCustomers.OrderBy(l => l.miles).ToList();
					break;
			}

			return saleCustomers;
		}

		/// <summary>
		/// Marks each customer as synced with the server, so upload checks no longer treat them as
		/// pending. The list is changed in place.
		/// </summary>
		public static void SetSaleCustomersDirtyAndIsServerData(List<SaleCustomerSync> saleCustomers)
		{
			foreach (var c in saleCustomers)
			{
				c.dirty = false;
				c.is_serverdata = true;
			}
		}

		/// <summary>
		/// Any failure in the try block skips the steps after it, e.g. if resetting the transaction
		/// data throws, the services are not stopped. The in-memory session fields below are always
		/// cleared either way.
		/// </summary>
		public static async Task Logout()
		{
			try
			{
				await DataAccess.DataStore.DeleteAsync("UserId");
				await DataAccess.DataStore.DeleteAsync("DefaultRoute");
				await DataAccess.DbAccess.ResetTransDataAsync();
				await DataAccess.DbAccess.SetDataDamageAsync(false);
				await StopServices();
			}
			catch { }

			Variables.CurrentUser = null;
			Variables.CurrentUserInfo = null;
			Variables.CurrentChatResponseResult = null;
			Variables.DefaultRoute = null;
			Variables.IsShouldRefreshWebUrl = true;
		}

		/// <summary>
		/// Stops the two SignalR connections, then location listening, then the foreground service,
		/// one after another. An exception stops the rest.
		/// </summary>
		public static async Task StopServices()
		{
			await Signalr.Stop();
			await MessagingSignalr.Stop();
			await LocationHelper.StopListening();
			DependencyService.Get<IBackgroundService>().StopForegroundServiceCompat();
		}

		/// <summary>
		/// IsLiteral and not IsInitOnly selects const fields only, and only string-typed ones are
		/// kept. FlattenHierarchy adds public constants inherited from base classes.
		/// </summary>
		public static List<string> GetAllPublicConstantValues(Type type)
		{
			return type
				.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
				.Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(string))
				.Select(x => (string)x.GetRawConstantValue())
				.ToList();
		}

		/// <summary>
		/// Values come in the order Enum.GetValues returns them, i.e. sorted by underlying value,
		/// each turned into text by GetDescription.
		/// </summary>
		public static List<string> GetEnumStringList<T>() where T : Enum
		{
			var l = new List<string>();
			foreach (Enum t in Enum.GetValues(typeof(T)))
			{
				l.Add(t.GetDescription());
			}

			return l;
		}

		/// <summary>
		/// A field with a DescriptionAttribute matches only on its description text, and a field
		/// without one matches on its name. The comparison is case-sensitive, and no match returns
		/// default, i.e. the enum member with value 0.
		/// </summary>
		public static T GetEnumValueFromDescription<T>(string description) where T : Enum
		{
			var type = typeof(T);
			if (type.IsEnum)
			{
				foreach (var field in type.GetFields())
				{
					if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
					{
						if (attribute.Description == description)
							return (T)field.GetValue(null);
					}
					else
					{
						if (field.Name == description)
							return (T)field.GetValue(null);
					}
				}
			}
			return default;
		}

		/// <summary>
		/// On Android, background sending is used when possible and a toast confirms it. Otherwise
		/// the SMS composer is opened. iOS always opens the composer, and other platforms do
		/// nothing. Any exception is reduced to a failure toast.
		/// </summary>
		public static void SendSms(string recipient, string messageText)
		{
			try
			{
				ISmsTask smsMessenger = CrossMessaging.Current.SmsMessenger;
				if (smsMessenger.CanSendSms)
				{
					if (Device.RuntimePlatform == "Android")
					{
						if (smsMessenger.CanSendSmsInBackground)
						{
							smsMessenger.SendSmsInBackground(recipient, messageText);
							DependencyService.Get<IToast>().LongAlert(AppResources.SmsSendToCustomer);
						}
						else
							smsMessenger.SendSms(recipient, messageText);
					}
					else if (Device.RuntimePlatform == "iOS")
					{
						smsMessenger.SendSms(recipient, messageText);
					}
				}
				else
				{
					DependencyService.Get<IToast>().LongAlert(AppResources.NotSendSms);
				}
			}
			catch
			{
				DependencyService.Get<IToast>().LongAlert(AppResources.SmsFailed);
			}
		}

		/// <summary>
		/// Copies from the stream's current position to the end. The input is left open and
		/// positioned at its end.
		/// </summary>
		public static byte[] StreamToByteArray(System.IO.Stream input)
		{
			MemoryStream ms = new MemoryStream();
			input.CopyTo(ms);
			return ms.ToArray();
		}

		/// <summary>
		/// Only the five listed extensions count, compared in lower case, so "PHOTO.PNG" is true
		/// while ".jpeg" and ".webp" are false.
		/// </summary>
		public static bool IsImage(string path)
		{
			if (string.IsNullOrWhiteSpace(path)) return false;
			var ext = new List<string> { ".jpg", ".jpe", ".bmp", ".gif", ".png" };
			return ext.Contains(System.IO.Path.GetExtension(path).ToLower());
		}

		public static bool IsPDF(string path)
		{
			if (string.IsNullOrWhiteSpace(path)) return false;
			return System.IO.Path.GetExtension(path).ToLower() == ".pdf";
		}

		public static bool IsBlobUrl(string path)
		{
			if (string.IsNullOrWhiteSpace(path)) return false;
			return path.StartsWith("http://") || path.StartsWith("https://");
		}

		/// <summary>
		/// The comparison is case-sensitive. ".png" and ".jpeg" go to the sign folder, ".pdf" and
		/// ".xlsx" go to the voucher folder, and anything else, including ".jpg" or ".PNG", gives
		/// an empty name so the file lands directly in the LocalApplicationData root.
		/// </summary>
		public static string GetFolderNameByFileExtension(string filename)
		{
			string folderName = "";
			if (Path.GetExtension(filename) == ".png" || Path.GetExtension(filename) == ".jpeg")
				folderName = Variables.LocalSignFolderName;
			else if (Path.GetExtension(filename) == ".pdf" || Path.GetExtension(filename) == ".xlsx")
				folderName = Variables.LocalVoucherFolderName;
			return folderName;
		}

		/// <summary>
		/// The only await is inside the catch, so when nothing fails the file is fully written
		/// before this call returns, even though callers cannot await it. Errors are shown in a
		/// dialog rather than thrown.
		/// </summary>
		public static async void SaveFileToLocal(string folderName, string filename, Stream data, bool isAddWaterMark = false, bool isOnlyShowSignImage = false)
		{
			try
			{
				if (data == null) return;
				string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
				string path = System.IO.Path.Combine(rootPath, folderName);
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}

				string fullpath = System.IO.Path.Combine(path, filename);
				// Deleting first means an older, longer file cannot leave trailing bytes behind
				// when it is opened with OpenOrCreate.
				if (File.Exists(fullpath))
				{
					File.Delete(fullpath);
				}

				var imageData = new byte[data.Length];
				using (FileStream fileStream = new FileStream(fullpath, FileMode.OpenOrCreate))
				{
					// The whole stream is read from position 0 whatever position the caller left
					// it at. The using block disposes the caller's stream, which must not be used
					// after this call.
					data.Position = 0;
					using (data)
					{
						data.Read(imageData, 0, (int)data.Length);
					}
					int length = imageData.Length;

					fileStream.Write(imageData, 0, length);
				}

				// The watermark text is today's date, with the time added when isOnlyShowSignImage
				// is set, e.g. "dd/MM/yyyy hh:mm tt". It is applied to the saved file in place.
				if (isAddWaterMark)
					DependencyService.Get<IImageWatermarkService>()?.AddWatermark(fullpath, DateTime.Now.ToString("dd/MM/yyyy" + (isOnlyShowSignImage ? " hh:mm tt" : "")), isOnlyShowSignImage);
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
			}
		}

		/// <summary>
		/// Returns an in-memory copy positioned at 0, so the file handle is closed before returning
		/// and the caller owns the stream. A null name or a missing file gives null.
		/// </summary>
		public static MemoryStream GetFileFromLocal(string folderName, string filename)
		{
			if (filename == null) return null;
			string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
			string fullpath = System.IO.Path.Combine(rootPath, folderName, filename);
			if (!File.Exists(fullpath)) return null;
			MemoryStream imageStream = new MemoryStream();

			using (FileStream fileStream = new FileStream(fullpath, FileMode.Open, FileAccess.Read))
			{
				fileStream.CopyTo(imageStream);
			}

			if (imageStream != null)
			{
				imageStream.Position = 0;
				return imageStream;
			}

			return null;
		}

		/// <summary>
		/// Same as GetFileFromLocal but for a full path the caller already has.
		/// </summary>
		public static MemoryStream GetFileStreamFromLocalByPath(string filePath)
		{
			if (!File.Exists(filePath)) return null;
			MemoryStream imageStream = new MemoryStream();

			using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				fileStream.CopyTo(imageStream);
			}

			if (imageStream != null)
			{
				imageStream.Position = 0;
				return imageStream;
			}

			return null;
		}

		/// <summary>
		/// The folder is chosen from the extension by GetFolderNameByFileExtension. The path is
		/// returned only when the file exists, otherwise null.
		/// </summary>
		public static string GetFilePathFromLocal(string filename)
		{
			string folderName = GetFolderNameByFileExtension(filename);
			string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
			string fullpath = System.IO.Path.Combine(rootPath, folderName, filename);
			if (!File.Exists(fullpath)) return null;
			return fullpath;
		}

		public static string GetFilePathFromLocal(string folder, string filename)
		{
			string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
			string fullpath = System.IO.Path.Combine(rootPath, folder, filename);
			if (!File.Exists(fullpath)) return null;
			return fullpath;
		}

		/// <summary>
		/// Attachments are stored one per subfolder: root / extension folder / foldername /
		/// filename. Any files already in that subfolder are deleted first, so it holds only the
		/// newest file, which GetAttachmentFromLocal relies on when it takes the first file.
		/// </summary>
		public static async void SaveAttachmentToLocal(string foldername, string filename, Stream data)
		{
			try
			{
				if (data == null) return;
				string getFolderName = GetFolderNameByFileExtension(filename);
				string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
				string path = System.IO.Path.Combine(rootPath, getFolderName, foldername);

				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				else
				{
					string[] files = Directory.GetFiles(path);
					if (files != null && files.Length > 0)
					{
						foreach (string file in files)
						{
							if (File.Exists(file))
							{
								// A file that cannot be deleted is skipped, and the save still
								// goes on.
								try
								{
									File.Delete(file);
								}
								catch { }
							}
						}
					}
				}

				string fullpath = System.IO.Path.Combine(path, filename);
				if (File.Exists(fullpath))
				{
					File.Delete(fullpath);
				}

				// Like SaveFileToLocal, the whole stream is read from position 0 and the caller's
				// stream is disposed.
				var docData = new byte[data.Length];
				using (FileStream fileStream = new FileStream(fullpath, FileMode.OpenOrCreate))
				{
					data.Position = 0;
					using (data)
					{
						data.Read(docData, 0, (int)data.Length);
					}
					int length = docData.Length;

					fileStream.Write(docData, 0, length);
				}
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
			}
		}

		/// <summary>
		/// The extension of oldfilename picks the base folder. If the attachment subfolder exists,
		/// its first file is used. Otherwise the method falls back to a file named oldfilename
		/// directly in the extension folder.
		/// </summary>
		public static MemoryStream GetAttachmentFromLocal(string foldername, string oldfilename)
		{
			string getFolderName = GetFolderNameByFileExtension(oldfilename);
			string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
			string folderpath = System.IO.Path.Combine(rootPath, getFolderName, foldername);
			string filepath = System.IO.Path.Combine(rootPath, getFolderName, oldfilename);
			string fullpath = "";

			if (Directory.Exists(folderpath))
			{
				string[] files = Directory.GetFiles(folderpath);
				if (files != null && files.Length > 0)
				{
					// Directory.GetFiles returns full paths, and Path.Combine returns the second
					// argument unchanged when it is rooted, so this is just files[0].
					fullpath = System.IO.Path.Combine(folderpath, files[0]);
				}
			}
			else
			{
				fullpath = filepath;
			}

			// An existing but empty subfolder leaves fullpath as "", which File.Exists reports as
			// false, so null is returned.
			if (!File.Exists(fullpath)) return null;
			MemoryStream imageStream = new MemoryStream();

			using (FileStream fileStream = new FileStream(fullpath, FileMode.Open, FileAccess.Read))
			{
				fileStream.CopyTo(imageStream);
			}

			if (imageStream != null)
			{
				imageStream.Position = 0;
				return imageStream;
			}

			return null;
		}

		/// <summary>
		/// Resolves the path by the same rules as GetAttachmentFromLocal but returns it instead of
		/// reading the file.
		/// </summary>
		public static string GetAttachmentPathFromLocal(string foldername, string oldfilename)
		{
			string getFolderName = GetFolderNameByFileExtension(oldfilename);
			string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
			string folderpath = System.IO.Path.Combine(rootPath, getFolderName, foldername);
			string filepath = System.IO.Path.Combine(rootPath, getFolderName, oldfilename);
			string fullpath = "";

			if (Directory.Exists(folderpath))
			{
				string[] files = Directory.GetFiles(folderpath);
				if (files != null && files.Length > 0)
				{
					fullpath = System.IO.Path.Combine(folderpath, files[0]);
				}
			}
			else
			{
				fullpath = filepath;
			}

			if (!File.Exists(fullpath)) return null;
			return fullpath;
		}

		/// <summary>
		/// Removes the whole attachment subfolder recursively when it exists. Otherwise it removes
		/// the flat file. Delete errors are ignored.
		/// </summary>
		public static void DeleteAttachmentFromLocal(string foldername, string oldfilename)
		{
			string getFolderName = GetFolderNameByFileExtension(oldfilename);
			string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
			string folderpath = System.IO.Path.Combine(rootPath, getFolderName, foldername);
			string filepath = System.IO.Path.Combine(rootPath, getFolderName, oldfilename);

			if (Directory.Exists(folderpath))
			{
				try
				{
					Directory.Delete(folderpath, true);
				}
				catch { }
			}
			else if (File.Exists(filepath))
			{
				try
				{
					File.Delete(filepath);
				}
				catch { }
			}
		}

		/// <summary>
		/// Reads, changes and writes back the per-device config JSON. Only businesses is replaced,
		/// so any other Configuration members already in the file are kept. A missing or blank file
		/// starts a new Configuration.
		/// </summary>
		public static void SaveBusinessToLocal(List<BusinessInfo> businessInfoList)
		{
			Configuration con = null;
			string getFilepath = GetConfigFilePath();
			if (File.Exists(getFilepath))
			{
				string contents = File.ReadAllText(getFilepath);
				if (!string.IsNullOrWhiteSpace(contents))
				{
					con = JsonHelper.Deserialize<Configuration>(contents);
				}
			}

			if (con == null)
				con = new Configuration();

			con.businesses = businessInfoList;
			string savingContents = JsonHelper.Serialize(con);
			File.WriteAllText(getFilepath, savingContents);
		}

		/// <summary>
		/// A missing file, blank content or a null businesses member all give an empty list, never
		/// null.
		/// </summary>
		public static List<BusinessInfo> GetBusinessFromLocal()
		{
			string getFilepath = GetConfigFilePath();
			if (File.Exists(getFilepath))
			{
				string getContents = File.ReadAllText(getFilepath);
				if (!string.IsNullOrWhiteSpace(getContents))
				{
					return JsonHelper.Deserialize<Configuration>(getContents).businesses ?? new List<BusinessInfo>();
				}
			}

			return new List<BusinessInfo>();
		}

		/// <summary>
		/// Fetches the config JSON from blob storage. A success code returns the body, 404 returns
		/// null to mean no config there yet, and any other status throws with the reason phrase.
		/// </summary>
		public static async Task<string> CheckConfigFileExistsOnBlob()
		{
			var url = GetConfigBlobUrl();
			var http = new HttpClient();
			var response = await http.GetAsync(url);
			if (response.IsSuccessStatusCode)
			{
				return await response.Content.ReadAsStringAsync();
			}
			else if (response.StatusCode == HttpStatusCode.NotFound)
			{
				return null;
			}
			else
			{
				throw new Exception(response.ReasonPhrase);
			}
		}

		/// <summary>
		/// Uploads the local per-device config to the same blob location that GetConfigBlobUrl
		/// reads from. No internet or no local file gives null, and otherwise the result of
		/// UploadToBlob is returned, which is empty text when the upload is skipped or fails.
		/// </summary>
		public static async Task<string> SaveConfigFileToBlob()
		{
			if (!IsInternetAvailable()) return null;

			string getFilepath = GetConfigFilePath();

			if (!File.Exists(getFilepath)) return null;

			MemoryStream iconeStream = new MemoryStream();

			using (FileStream fileStream = new FileStream(getFilepath, FileMode.Open, FileAccess.Read))
			{
				fileStream.CopyTo(iconeStream);
			}
			if (iconeStream == null) return null;

			iconeStream.Position = 0;

			return await UploadToBlob(iconeStream, "0", BlobStorage.MediaType.Configuration, @"c/d", Variables.DeviceId + ".json");
		}

		/// <summary>
		/// Deletes the file from its extension folder. A missing file or a failed delete is
		/// ignored.
		/// </summary>
		public static void DeleteFileFromLocal(string filename)
		{
			string folderName = GetFolderNameByFileExtension(filename);
			string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
			string fullpath = System.IO.Path.Combine(rootPath, folderName, filename);

			if (File.Exists(fullpath))
			{
				try
				{
					File.Delete(fullpath);
				}
				catch { }
			}
		}

		/// <summary>
		/// Deletes only the files directly inside the voucher and sign folders, so attachment
		/// subfolders stay. The first failure stops the cleanup, shows a toast and returns false.
		/// </summary>
		public static bool DeleteUnnecessaryFilesFromLocal()
		{
			try
			{
				string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);

				string voucherPath = System.IO.Path.Combine(rootPath, Variables.LocalVoucherFolderName);
				if (Directory.Exists(voucherPath))
				{
					DirectoryInfo di = new DirectoryInfo(voucherPath);

					foreach (System.IO.FileInfo file in di.GetFiles())
					{
						file.Delete();
					}
				}

				string signPath = System.IO.Path.Combine(rootPath, Variables.LocalSignFolderName);
				if (Directory.Exists(signPath))
				{
					DirectoryInfo di = new DirectoryInfo(signPath);

					foreach (System.IO.FileInfo file in di.GetFiles())
					{
						file.Delete();
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				DependencyService.Get<IToast>().LongAlert(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// The logo folder is emptied before the blank-url check, so a blank url clears the logo.
		/// Otherwise the new logo is downloaded and saved under the last segment of the url.
		/// </summary>
		public static void UpdateBranchLogo(string url)
		{
			try
			{
				string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);

				string logoFolderPath = System.IO.Path.Combine(rootPath, Variables.LocalLogoFolderName);
				if (Directory.Exists(logoFolderPath))
				{
					DirectoryInfo di = new DirectoryInfo(logoFolderPath);

					foreach (System.IO.FileInfo file in di.GetFiles())
					{
						file.Delete();
					}
				}

				if (string.IsNullOrWhiteSpace(url)) return;

				var downloader = DependencyService.Get<IDownloader>();
				EventHandler<byte[]> handler = null;
				// The handler removes itself on first use, so a later download raised on the
				// shared downloader does not save another logo.
				handler = (sd, result) =>
				{
					downloader.OnDataDownloaded -= handler;
					byte[] data = new byte[result.Length];
					data = result;
					SaveFileToLocal(Variables.LocalLogoFolderName, Path.GetFileName(url), new MemoryStream(data));
				};
				downloader.OnDataDownloaded += handler;
				downloader.DownloadFile(url);
			}
			catch (Exception ex)
			{
				DependencyService.Get<IToast>().LongAlert(ex.Message);
			}
		}

		/// <summary>
		/// The task completes true when the downloader raises OnDataDownloaded and the data has
		/// been saved through SaveFileToLocal. It completes false only if setting up the download
		/// throws. Otherwise it stays pending until the event fires.
		/// </summary>
		public static Task<bool> DownloadFromBlob(string url, string filename)
		{
			var tcs = new TaskCompletionSource<bool>();
			try
			{
				var downloader = DependencyService.Get<IDownloader>();
				EventHandler<byte[]> handler = null;
				handler = (sd, result) =>
				{
					downloader.OnDataDownloaded -= handler;
					byte[] data = new byte[result.Length];
					data = result;
					SaveFileToLocal(GetFolderNameByFileExtension(filename), filename, new MemoryStream(data));
					tcs.TrySetResult(true);
				};
				downloader.OnDataDownloaded += handler;
				downloader.DownloadFile(url);
			}
			catch (Exception)
			{
				tcs.TrySetResult(false);
			}
			return tcs.Task;
		}

		/// <summary>
		/// Returns an empty string instead of a URL when the hosting option is "On-Premise", when
		/// there is no internet, or after an upload error has been shown in a dialog. Callers check
		/// for blank text to find out whether the upload happened.
		/// </summary>
		public static async Task<string> UploadToBlob(Stream stream, string appId, BlobStorage.MediaType mediaType, string folderName, string fileName)
		{
			try
			{
				if (Options.options.ValnotecHM == "On-Premise" || !IsInternetAvailable()) return string.Empty;
				return await BlobStorage.UploadFileAsync(stream, appId, mediaType, folderName, fileName);
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
				return string.Empty;
			}
		}

		/// <summary>
		/// Resizes using the default maximum scale and quality from Model.variables. On an error a
		/// dialog is shown and null is returned.
		/// </summary>
		public static async Task<Stream> ReduceUploadImageSize(Stream imageStream)
		{
			try
			{
				return ImageUtils.Resize(imageStream, Model.variables._default_maximum_image_scale_forDocumentory, Model.variables._default_maximum_image_quality);
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
				return null;
			}
		}

		/// <summary>
		/// "t" maps to "OT", and every other type, including "s", "o", "f" and unknown values,
		/// gives "CR".
		/// </summary>
		public static string GetCashReceivePrefixByInvtype(string type)
		{
			if (type == "s" || type == "o" || type == "f")
				return "CR";
			else if (type == "t")
				return "OT";
			return "CR";
		}

		/// <summary>
		/// "t" maps to "OT", and every other type, including "p", "o" and unknown values, gives
		/// "CP".
		/// </summary>
		public static string GetCashPaidPrefixByInvtype(string type)
		{
			if (type == "p" || type == "o")
				return "CP";
			else if (type == "t")
				return "OT";
			return "CP";
		}

		/// <summary>
		/// Fills the user, branch and customer ids and marks the record dirty. CurrentUser and
		/// sale_customer must be non-null, because branchid and customerid are read without null
		/// checks.
		/// </summary>
		public static void SetCreditPaymentRequireData(SaleCashReceive saleCashReceive)
		{
			saleCashReceive.userid = Variables.CurrentUser?.userid;
			saleCashReceive.branchid = Variables.CurrentUser.branchid;
			saleCashReceive.customerid = saleCashReceive.sale_customer.customerid;
			if (!saleCashReceive.dirty)
				saleCashReceive.dirty = true;
		}

		/// <summary>
		/// Saves one credit payment to the server together with its linked voucher payments. Any
		/// invtype other than "t" becomes "s", so an offline "o" record is saved as a normal sale
		/// receive. The result is false when the server saves nothing or when an exception is shown
		/// in a dialog.
		/// </summary>
		public static async Task<bool> SaveCreditPayment(SaleCashReceive saleCashReceive, List<SaleVoucherCashReceive> saleVoucherCashReceiveList)
		{
			bool isSuccess = false;
			SetCreditPaymentRequireData(saleCashReceive);
			if (saleCashReceive.invtype != "t")
				saleCashReceive.invtype = "s";
			// Only the first entry per voucherid is kept, so a voucher listed twice is posted
			// once.
			var invoices = saleVoucherCashReceiveList.DistinctBy(d => d.voucherid).ToArray();
			var param = new PostSalePayment
			{
				payments = new SaleCashReceive[0],
				voucher_payments = invoices,
			};
			await Task.Delay(50);
			// The shared semaphore keeps this save and SaveOfflineCreditPayment from running at
			// the same time. It is always released in finally.
			await Variables.semaphore.WaitAsync();
			try
			{
				await AlertDialog.ShowLoading(AppResources.Loading);

				// If a PDF for this receive exists locally, it is uploaded first so its URL goes
				// to the server in the same save.
				if (Variables.IsCloudStorageUse)
				{
					string fileName = saleCashReceive.cash_receive_id.ToString() + ".pdf";
					MemoryStream imageStream = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(fileName), fileName);
					if (imageStream != null)
					{
						saleCashReceive.url_attach = await UploadToBlob(imageStream, Variables.AppId, BlobStorage.MediaType.SaleCashReceive, @"pp", saleCashReceive.cash_receive_id.ToString() + ".pdf");
					}
				}

				// Only records not yet on the server get a new reference id. Its prefix is "CR" or
				// "OT" followed by the counter id, and it is generated against the
				// cash_receive_ref_id column of the sale_cash_receive table.
				if (!saleCashReceive.is_serverdata)
				{
					var cashrecv_prefix = "";
					if (saleCashReceive.invtype == "s" || saleCashReceive.invtype == "o")
						cashrecv_prefix = "CR" + Variables.CounterId;
					else if (saleCashReceive.invtype == "t")
						cashrecv_prefix = "OT" + Variables.CounterId;
					saleCashReceive.cash_receive_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(cashrecv_prefix, "sale_cash_receive", "cash_receive_ref_id");
				}
				param.payments = param.payments.Add(saleCashReceive);
				var result = await sale_cash_receive.SaveMobile(param);
				if (result > 0)
				{
					saleCashReceive.dirty = false;
					saleCashReceive.is_serverdata = true;
					// After a successful server save, the local offline copy is removed so it is
					// not synced again.
					if (await DataAccess.SaleCashReceive.GetAsync(saleCashReceive.cash_receive_id) != null) //When Save Update.
						await DataAccess.SaleCashReceive.DeleteAsync(saleCashReceive.cash_receive_id);
					ShouldRefresh.IsShouldRefreshOfflineCreditPayment = true;
					DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
				}
				else
				{
					DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);
				}
				// The result is true only when the server saved at least one row and no exception
				// occurred.
				isSuccess = result > 0;
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
				isSuccess = false;
			}
			finally
			{
				await AlertDialog.HideLoading();
				Variables.semaphore.Release();
			}
			return isSuccess;
		}

		/// <summary>
		/// Stores the payment in the local database as invtype "o". It inserts when no row has this
		/// cash_receive_id and updates otherwise. The record stays dirty, so it still counts as
		/// unsynced until it is saved to the server.
		/// </summary>
		public static async Task<bool> SaveOfflineCreditPayment(SaleCashReceive saleCashReceive)
		{
			SetCreditPaymentRequireData(saleCashReceive);

			saleCashReceive.invtype = "o";

			await Variables.semaphore.WaitAsync();
			try
			{
				if (await DataAccess.SaleCashReceive.GetAsync(saleCashReceive.cash_receive_id) == null) //Insert
					await DataAccess.SaleCashReceive.InsertAsync(saleCashReceive);
				else//Edit
					await DataAccess.SaleCashReceive.UpdateAsync(saleCashReceive);
				ShouldRefresh.IsShouldRefreshOfflineCreditPayment = true;
				DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
				return true;
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
				return false;
			}
			finally
			{
				Variables.semaphore.Release();
			}
		}

		/// <summary>
		/// Asks the server for the customer's closing balance in this currency, as of the receive
		/// date, in this branch. With no server connection it returns null instead of a value, and
		/// server errors propagate to the caller.
		/// </summary>
		public static async Task<decimal?> GetCreditPaymentBalance(SaleCashReceive saleCashReceive)
		{
			decimal? balance = null;
			if (await IsConnectedWithServer())
			{
				decimal result = await sale_voucher.GetClosingBalanceByGivenDate(saleCashReceive.customerid, saleCashReceive.currid, saleCashReceive.receive_date, saleCashReceive.branchid);
				balance = result;
			}
			return balance;
		}

		/// <summary>
		/// Returns the server's discount for this cash receive, or null with no server connection.
		/// </summary>
		public static async Task<decimal?> GetCreditPaymentDiscount(SaleCashReceive saleCashReceive)
		{
			decimal? discount = null;
			if (await IsConnectedWithServer())
			{
				decimal result = await sale_voucher.GetCashReceiveDiscount(saleCashReceive.cash_receive_id);
				discount = result;
			}
			return discount;
		}

		/// <summary>
		/// Makes sure the printer settings exist, builds the print file unless a path is given, and
		/// prints copy_count copies. It then uploads the PDF and stores its URL on the server when
		/// cloud storage is in use.
		/// </summary>
		public static async Task<bool> CreditPaymentPrint(SaleCashReceive saleCashReceive, string path = null)
		{
			if (!await CheckPrinterOption()) return false;
			try
			{
				var balance = await GetCreditPaymentBalance(saleCashReceive);
				var discount = await GetCreditPaymentDiscount(saleCashReceive);
				string imgPath = path ?? await PdfHelper.InitPrintImageForCreditPayment(saleCashReceive, balance, discount);
				if (string.IsNullOrWhiteSpace(imgPath))
				{
					return false;
				}
				bool printSuccess = false;
				// Printing counts as successful if any copy succeeded. A copy_count of 0 prints
				// nothing and is reported as a failure.
				for (int i = 0; i < Variables.PrinterSettings.copy_count; i++)
				{
					var thisPrintSuccess = await Print(imgPath);
					printSuccess = thisPrintSuccess || printSuccess;
				}
				if (!printSuccess)
				{
					ShowToastForAndroidNotPrint(AppResources.NotPrintCreditPayment);
					return false;
				}

				if (Variables.IsCloudStorageUse && await IsConnectedWithServer())
				{
					string fileName = saleCashReceive.cash_receive_id.ToString() + ".pdf";
					MemoryStream imageStream = GetFileFromLocal(GetFolderNameByFileExtension(fileName), fileName);
					if (imageStream != null)
					{
						saleCashReceive.url_attach = await UploadToBlob(imageStream, Variables.AppId, BlobStorage.MediaType.SaleCashReceive, @"pp", saleCashReceive.cash_receive_id.ToString() + ".pdf");

						if (!string.IsNullOrWhiteSpace(saleCashReceive.url_attach))
						{
							// The record is marked synced only when the server reports that at
							// least one row was updated with the new URL. An exception during this
							// upload step still lands in the catch below and returns false after
							// printing.
							if (await APIAccess.sale_cash_receive.UpdateUrlAttach(saleCashReceive) > 0)
							{
								saleCashReceive.dirty = false;
								saleCashReceive.is_serverdata = true;
							}
						}
					}
				}
				return true;
			}
			catch (Exception)
			{
				DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintCreditPayment);
				return false;
			}
		}

		public static async Task<bool> IsInternetAvailableAndShowAlert()
		{
			if (!IsInternetAvailable())
			{
				await AlertDialog.ShowWarningDialog(AppResources.RequireInternet + "\n" + AppResources.CheckConnection);
				return false;
			}
			return true;
		}

		public static async Task<bool> IsConnectedWithServerAndShowAlert(string url = null)
		{
			if (!await IsConnectedWithServer(url))
			{
				await AlertDialog.ShowWarningDialog(AppResources.ServerConnectError);
				return false;
			}
			return true;

		}

		/// <summary>
		/// Only NetworkAccess.Internet counts. Local, ConstrainedInternet, None and Unknown all
		/// give false.
		/// </summary>
		public static bool LookupConnection()
		{
			if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet) return false;
			return true;
		}

		/// <summary>
		/// First checks platform connectivity. Then it reads the cached flag, asking
		/// INetworkService to fill it in when it is null. If the flag is still null, .Value throws
		/// and the catch returns false.
		/// </summary>
		public static bool IsInternetAvailable()
		{
			try
			{
				if (!LookupConnection()) return false;

				if (Variables.IsInternetAvailable == null)
				{
					DependencyService.Get<INetworkService>().UpdateIsInternetAvailable();
				}
				return Variables.IsInternetAvailable.Value;
			}
			catch { return false; }
		}

		/// <summary>
		/// With a url, it probes that server. A positive result is cached and returned, while a
		/// negative one returns false without changing the cache. Without a url, the cached flag is
		/// returned, and when the flag is null INetworkService refreshes it first. Local and
		/// ConstrainedInternet access still go on to the check.
		/// </summary>
		public static async Task<bool> IsConnectedWithServer(string url = null)
		{
			try
			{
				if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Unknown || Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.None) return false;

				if (Variables.IsConnectedWithServer == null || !string.IsNullOrWhiteSpace(url))
				{
					if (!string.IsNullOrWhiteSpace(url))
					{
						var result = await DependencyService.Get<INetworkService>().GetServerConnectionStatus(url);
						if (result)
						{
							Variables.IsConnectedWithServer = result;
							return Variables.IsConnectedWithServer.Value;
						}
						return false;
					}
					await DependencyService.Get<INetworkService>().UpdateIsConnectedWithServer(null);
				}
				return Variables.IsConnectedWithServer.Value;
			}
			catch
			{
				return false;
			}
		}

		public static string GetValidUrl(string url)
		{
			if (string.IsNullOrWhiteSpace(url)) return "";
			if (url.EndsWith("/"))
				url = url.Remove(url.Length - 1);
			if (IsIPv4Address(url)) // check ip address
				return GetLongIP(url);
			var u = GetFormattedUrl(url);
			if (IsHttpUrl(u))
				return u;
			return "";
		}

		public static bool IsIPv4Address(string ipStr)
		{
			// Any scheme prefix is removed before parsing. IPv6 addresses also return true, so
			// they too take the GetLongIP path.
			if(IPAddress.TryParse(ipStr.Replace("http://", "").Replace("https://", ""), out var ip))
			{
				switch (ip.AddressFamily)
				{
					case AddressFamily.InterNetwork:
					case AddressFamily.InterNetworkV6:
						return true;
				}
			}
			return false;
		}

		public static bool IsHttpUrl(string url)
		{
			if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
				return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
			return false;
		}

		public static string GetFormattedUrl(string url)
		{
			if (url.StartsWith("https://"))
				return url;
			if (url.StartsWith("http://"))
				url = url.Replace("http://", "");
			return "https://" + url;
		}

		public static string GetLongIP(string ip)
		{
			if (string.IsNullOrWhiteSpace(ip)) return "";
			if (ip.StartsWith("http://"))
				ip = ip.Replace("http://", "");
			if (!ip.StartsWith("https://"))
				ip = "https://" + ip;
			if (!ip.EndsWith(Variables.UrlPort))
				ip += Variables.UrlPort;
			return ip;
		}

		public static string GetShortIP(string ip)
		{
			if (string.IsNullOrWhiteSpace(ip)) return "";
			if (ip.Contains("//"))
				ip = ip.Substring(ip.IndexOf("//") + 2);
			if (ip.EndsWith(":7300"))
				ip = ip.Replace(":7300", "");
			return ip;
		}

		/// <summary>
		/// Checks the local tables one by one and stops at the first that has unsynced rows, so the
		/// later tables are queried only when the earlier ones are clean.
		/// </summary>
		public static async Task<bool> IsUnsyncDataExist()
		{
			bool result = await DataAccess.SaleCustomer.HasUnsync();
			if (!result)
				result = await DataAccess.SaleVoucher.HasUnsync();
			if (!result)
				result = await DataAccess.SaleCashReceive.HasUnsync();
			if (!result)
				result = await DataAccess.Warranty.HasUnsync();
			if (!result)
				result = await DataAccess.WarrantyDetail.HasUnsync();
			if (!result)
				result = await DataAccess.AccountTransfer.HasUnsync();
			if (!result)
				result = await DataAccess.Expense.HasUnsync();
			if (!result)
				result = await DataAccess.TaskInfo.HasUnsync();
			if (!result)
				result = await DataAccess.PurchaseRequest.HasUnsync();
			return result;
		}

		/// <summary>
		/// Same short-circuit check, limited to the four tables that affect the cashbook.
		/// </summary>
		public static async Task<bool> IsUnsyncDataExistForCashbook()
		{
			bool result = await DataAccess.SaleVoucher.HasUnsync();
			if (!result)
				result = await DataAccess.SaleCashReceive.HasUnsync();
			if (!result)
				result = await DataAccess.Expense.HasUnsync();
			if (!result)
				result = await DataAccess.AccountTransfer.HasUnsync();
			return result;
		}

		/// <summary>
		/// Restores the saved business from the local DataStore, points the API client at its
		/// normalised URL, and refreshes the server connection status for that URL. It returns
		/// false and changes nothing when no business has been saved.
		/// </summary>
		public static async Task<bool> CheckCurrentBusinessAndAssign()
		{
			var currBusStr = await DataAccess.DataStore.GetDataAsync("CurrentBusiness");
			if (currBusStr == null)
				return false;

			Variables.CurrentBusiness = JsonHelper.Deserialize<BusinessInfo>(currBusStr);
			APIAccess.Shared.HttpClientService.AbsoluteUrl = GetValidUrl(Variables.CurrentBusiness.url);
			await DependencyService.Get<INetworkService>().UpdateIsConnectedWithServer(APIAccess.Shared.HttpClientService.AbsoluteUrl);
			return true;
		}

		/// <summary>
		/// null means no route filter. That happens when the user may read other users' sale
		/// vouchers, or when no default route is set, with Guid.Empty counting as no route.
		/// </summary>
		public static Guid? GetRouteIdByVoucherPermission()
		{
			if (IsAccessPermission("allowToSeeOtherSaleVouchers", Models.PermissionStatus.Read))
				return null;

			if (Variables.DefaultRoute == null || Variables.DefaultRoute.routeid == Guid.Empty)
				return null;
			return Variables.DefaultRoute.routeid;
		}

		/// <summary>
		/// Maps the requested action to a permission flag name and reads that flag from the current
		/// user's permission entry for the form. A missing user, level or entry gives false. For
		/// Edit with a creation date, the time limit is checked first.
		/// </summary>
		public static bool IsAccessPermission(string formid, Models.PermissionStatus status = Models.PermissionStatus.Read, DateTime? datacreate_date = null)
		{
			var name = "";
			switch (status)
			{
				case Models.PermissionStatus.Read:
					name = "allow_to_read";
					break;
				case Models.PermissionStatus.Add:
					name = "allow_to_add";
					break;
				case Models.PermissionStatus.Edit:
					name = "allow_to_edit";
					break;
				case Models.PermissionStatus.Delete:
					name = "allow_to_delete";
					break;
				case Models.PermissionStatus.Unlock:
					name = "allow_to_unlock";
					break;
			}
			if (status == Models.PermissionStatus.Edit && datacreate_date != null && !IsAllowEditByDuration(datacreate_date.Value))
				return false;

			var permission = Variables.CurrentUser?.userLevel?.permissions?.FirstOrDefault(p => p.formid == formid);
			return permission != null && (bool)permission.GetValue(name);
		}

		/// <summary>
		/// Runs the async user-level lookup on the thread pool and blocks until it finishes. The
		/// limit applies only when allowedit is set, and the check is strict: with a 24-hour limit,
		/// a record created 30 hours ago gives 24 &gt; 30, which is false, so editing is denied. A
		/// missing level allows editing.
		/// </summary>
		public static bool IsAllowEditByDuration(DateTime datacreate_date)
		{
			return Task.Run(async () =>
			{
				var result = await ObjectDataManager.GetUserLevel(Variables.CurrentUser.userlevelid);
				if (result != null)
				{
					var timeDifference = (DateTime.Now - datacreate_date).TotalHours;
					if (result.allowedit)
						return result.alloweditduration > timeDifference;
				}
				return true;
			}).Result;
		}

		/// <summary>
		/// The filter table holds a single row, read without a key. The row is updated when one
		/// exists and inserted otherwise.
		/// </summary>
		public static async Task SetFilterFieldsToLocalDb(FilterField filterField)
		{
			var usr = await DataAccess.FilterField.GetAsync();
			if (usr != null) //Edit
				await DataAccess.FilterField.UpdateAsync(filterField);
			else //Insert
				await DataAccess.FilterField.InsertAsync(filterField);
		}

		/// <summary>
		/// Fails with a warning when the server date cannot be fetched. If the device clock is off
		/// by more than the allowed drift, CheckDiffOfServerAndDeviceDateTime closes the app.
		/// </summary>
		public static async Task<bool> IsValidSystemDateTimeAndShowAlert(string url = null)
		{
			var server_date = await CheckNetworkAvailableByServerDateTime(null, url);
			if (server_date != null)
			{
				if (!await CheckDiffOfServerAndDeviceDateTime(server_date.Value))
					return false;
			}
			else
			{
				await AlertDialog.ShowWarningDialog(AppResources.ServerConnectError);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Prefers the server's time and falls back to the device's local time when the server
		/// cannot be reached.
		/// </summary>
		public static async Task<DateTime> GetDateTime()
		{
			var server_date = await CheckNetworkAvailableByServerDateTime();
			if (server_date != null)
			{
				return server_date.Value;
			}
			return DateTime.Now;
		}

		/// <summary>
		/// Returns null when platform network access is None or Unknown, or when the request fails
		/// for any reason, including cancellation. Otherwise it returns the server date from the
		/// default or the given url.
		/// </summary>
		public static async Task<DateTime?> CheckNetworkAvailableByServerDateTime(CancellationToken? cancellationToken = null, string url = null)
		{
			try
			{
				if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Unknown || Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.None) return null;
				DateTime result;
				if (string.IsNullOrWhiteSpace(url))
					result = await APIAccess.version.GetDateAsync(cancellationToken);
				else
					result = await APIAccess.version.GetDateAsync(url, cancellationToken);
				return result;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Allows up to 5 minutes of drift either way, 5 itself included. A device 6 minutes behind
		/// gives |-6| &gt; 5, so the dialog is shown and the app is closed.
		/// </summary>
		public static async Task<bool> CheckDiffOfServerAndDeviceDateTime(DateTime server_date)
		{
			if (Math.Abs((server_date - DateTime.Now).TotalMinutes) > 5)
			{
				await AlertDialog.ShowInformationDialog("Device time was changed.Please check your date time settings and try again.");
				DependencyService.Get<ICloseApplicationService>().CloseApplication();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true only when the server asks for a sync after the locally stored "SyncAt" time
		/// and the user then completes a sync in the popup. No connection, no request from the
		/// server, an up-to-date device or any error give false.
		/// </summary>
		public static async Task<bool> CheckPleaseSync()
		{
			var tcs = new TaskCompletionSource<bool>();
			try
			{
				if (!await IsConnectedWithServer())
				{
					tcs.TrySetResult(false);
					return await tcs.Task;
				}

				var please_sync_date = await program_option.GetPleaseSync();
				if (please_sync_date == null)
				{
					tcs.TrySetResult(false);
					return await tcs.Task;
				}

				string sync_at_date = await DataAccess.DataStore.GetDataAsync("SyncAt");
				// A device that has never stored a sync time is treated as out of date. The stored
				// text is read with DateTime.Parse under the current culture.
				if (sync_at_date == null || DateTime.Parse(sync_at_date) < please_sync_date)
				{
					await AlertDialog.ShowCustomDialog(AppResources.SyncOfflineData, AppResources.GoToOfflineData);

					if (PopupNavigation.Instance.PopupStack.Count > 0)
						await PopupNavigation.Instance.PopAllAsync();

					var page = new DataSyncPage();
					// When the sync page closes, an unchanged "SyncAt" value means no sync
					// happened, so the result is false.
					page.Disappearing += async (sd, er) =>
					{
						if (await DataAccess.DataStore.GetDataAsync("SyncAt") == sync_at_date)
							tcs.TrySetResult(false);
						else
							tcs.TrySetResult(true);
					};
					await PopupNavigation.Instance.PushAsync(page, false);
				}
				else
				{
					tcs.TrySetResult(false);
				}
			}
			catch (Exception ex)
			{
				tcs.TrySetResult(false);
				DependencyService.Get<IToast>().LongAlert(ex.Message);
			}
			return await tcs.Task;
		}

		public static double Truncate(double value, int places) //no zero if specified decimal place has only zero like (0.5670000)if 4.
		{
			// For example, (3.14159, 2): factor 100, 314.159 truncates to 314, so the result is
			// 3.14. Negative values truncate toward zero, so -1.239 gives -1.23.
			double factor = Math.Pow(10, places);
			return Math.Truncate(value * factor) / factor;
		}

		/// <summary>
		/// The per-device config file is named after Variables.DeviceId and lives directly in
		/// LocalApplicationData.
		/// </summary>
		public static string GetConfigFilePath()
		{
			string fileName = Variables.DeviceId + ".json";
			string rootPath = GetFolderPath(SpecialFolder.LocalApplicationData);
			return System.IO.Path.Combine(rootPath, fileName);
		}

		/// <summary>
		/// Builds the blob URL at the same location that SaveConfigFileToBlob uploads to, with
		/// "?r=1" added as the query.
		/// </summary>
		public static string GetConfigBlobUrl()
		{
			return BlobStorage.GetBlobUrl("0", BlobStorage.MediaType.Configuration, @"c/d", Variables.DeviceId + ".json") + "?r=1";
		}

		public static async Task<int> GetCusItemDiscountRowCount(Guid cache_key)
		{
			return await sale_customer_item_discount.GetRowCountAsync(cache_key, Variables.CurrentUser.branchid);
		}

		/// <summary>
		/// Integer division ignores the remainder. With 2500 rows and a maximum of 1000 rows the
		/// result is 2.
		/// </summary>
		public static int GetCusItemDiscountPartation(int totalRows)
		{
			return totalRows / Variables.SaleCustomerItemDiscountMaxRows;
		}

		/// <summary>
		/// Does nothing when no cache key is set. Server errors are ignored, and the stored key is
		/// left unchanged.
		/// </summary>
		public static async Task ReleaseSaleCustomerItemDiscountCacheKey()
		{
			if (Variables.SaleCustomerItemDiscountCacheKey == Guid.Empty) return;
			try
			{
				await sale_customer_item_discount.ReleaseCache(Variables.SaleCustomerItemDiscountCacheKey);
			}
			catch { }
		}

		/// <summary>
		/// Opens the platform map app at the point in default navigation mode. A missing coordinate
		/// shows a warning, and a failure shows an error dialog.
		/// </summary>
		public static async Task NavigateToGoogleMap(float? lat, float? lng)
		{
			try
			{
				if (lat != null && lng != null)
				{
					var location = new Xamarin.Essentials.Location((float)lat, (float)lng);
					var options = new MapLaunchOptions { NavigationMode = NavigationMode.Default };

					await Map.OpenAsync(location, options);
				}
				else
				{
					await AlertDialog.ShowWarningDialog("Invalid latitude and longitude.");
				}
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
			}
		}

		/// <summary>
		/// Records that a screen or popup was shown (SaleVoucherDetailView's adjustment popup calls
		/// it on Appearing); the trail goes to the app log.
		/// </summary>
		public static void TrackPage(string pageName)
		{
			Logger.Log(pageName, nameof(TrackPage));
		}

		/// <summary>
		/// Iterates over a copy of the stack so that removing pages does not change the collection
		/// being looped over. A null type removes every page, and a given type removes only pages
		/// of exactly that type, not subclasses.
		/// </summary>
		public static void RemovePageFromNavigationStack(Type type = null)
		{
			if (Shell.Current.Navigation.NavigationStack.Count < 1) return;
			foreach (var p in Shell.Current.Navigation.NavigationStack.ToList())
			{
				if (p != null)
				{
					if (type == null || p.GetType() == type)
						Shell.Current.Navigation.RemovePage(p);
				}
			}
		}

		/// <summary>
		/// Looks up the MIME type for the file name through MimeTypeMap.
		/// </summary>
		public static string GetMimeType(string fileName)
		{
			return MimeTypeMap.GetMimeType(fileName);
		}
	}
}
