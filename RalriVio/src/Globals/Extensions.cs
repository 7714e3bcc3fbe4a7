using RalriVio.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace RalriVio.Globals
{
    /// <summary>
    /// Extension forms of the helpers in Functions (CloneObj, GetDecFormat, IsAccessPermission) and
    /// the object conversions the pages and data-access classes call on their values.
    /// </summary>
    public static class Extensions
    {
        #region Object copies

        /// <summary>
        /// Deep copy through JSON, so the copy shares no reference with the original.
        /// </summary>
        public static T CloneObj<T>(this T obj)
        {
            return Functions.CloneObj<T>(obj);
        }

        public static T CloneObj<T>(this object obj)
        {
            return Functions.CloneObj<T>(obj);
        }

        /// <summary>
        /// Copies an object into another type through JSON: members of the same name carry over,
        /// the others keep their defaults.
        /// </summary>
        public static T CastObj<T>(this object obj)
        {
            return Functions.CloneObj<T>(obj);
        }

        /// <summary>
        /// Turns a Model record into its RalriVio.Models class (a copy: the record is not changed).
        /// </summary>
        public static TDerived ToDerived<TBase, TDerived>(this TBase obj)
        {
            return obj == null ? default : Functions.CloneObj<TDerived>(obj);
        }

        public static List<TDerived> ToDerived<TBase, TDerived>(this IEnumerable<TBase> list)
        {
            return list?.Select(i => i.ToDerived<TBase, TDerived>()).ToList();
        }

        public static TDerived ToDerived<TDerived>(this object obj)
        {
            return obj == null ? default : Functions.CloneObj<TDerived>(obj);
        }

        public static List<TDerived> ToDerived<TDerived>(this IEnumerable<object> list)
        {
            return list?.Select(i => i.ToDerived<TDerived>()).ToList();
        }

        public static List<Models.WarrantyDetailProductCode> ToDerived(this IEnumerable<Model.warranty_detail_product_code> list)
        {
            return list.ToDerived<Model.warranty_detail_product_code, Models.WarrantyDetailProductCode>();
        }

        public static List<Models.WarrantyDetailExpire> ToDerived(this IEnumerable<Model.warranty_detail_expire> list)
        {
            return list.ToDerived<Model.warranty_detail_expire, Models.WarrantyDetailExpire>();
        }

        /// <summary>
        /// The Model records of local rows (to put them back on their parent record).
        /// </summary>
        public static IEnumerable<Model.warranty_detail_product_code> ToBased(this IEnumerable<Models.WarrantyDetailProductCode> list)
        {
            return list.Cast<Model.warranty_detail_product_code>();
        }

        public static IEnumerable<Model.warranty_detail_expire> ToBased(this IEnumerable<Models.WarrantyDetailExpire> list)
        {
            return list.Cast<Model.warranty_detail_expire>();
        }

        #endregion

        #region Reflection

        /// <summary>
        /// Value of the named public property (or field) of an object; null when the object is null
        /// or has no such member.
        /// </summary>
        public static object GetValue(this object obj, string name)
        {
            if (obj == null || string.IsNullOrEmpty(name))
                return null;
            var type = obj.GetType();
            var property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
            if (property != null)
                return property.GetValue(obj);
            return type.GetField(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(obj);
        }

        /// <summary>
        /// The Description attribute of an enum value, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }

        #endregion

        #region Arrays, texts and dates

        /// <summary>
        /// A new array with the items added at the end (a null array counts as empty).
        /// </summary>
        public static T[] Add<T>(this T[] array, params T[] items)
        {
            return (array ?? new T[0]).Concat(items ?? new T[0]).ToArray();
        }

        public static IEnumerable<T> Add<T>(this IEnumerable<T> source, params T[] items)
        {
            return (source ?? new T[0]).Concat(items ?? new T[0]);
        }

        public static int FindIndex<T>(this T[] array, Predicate<T> match)
        {
            return Array.FindIndex(array, match);
        }

        /// <summary>
        /// Index of the first item that matches, or -1; for lists that have no FindIndex of their own
        /// (the observable collections the pages keep).
        /// </summary>
        public static int FindIndex<T>(this IList<T> list, Predicate<T> match)
        {
            for (int i = 0; i < list.Count; i++)
                if (match(list[i]))
                    return i;
            return -1;
        }

        /// <summary>
        /// The same as FindIndex, under the name the detail lists call it by.
        /// </summary>
        public static int IndexOf<T>(this IList<T> list, Predicate<T> match)
        {
            return list.FindIndex(match);
        }

        /// <summary>
        /// The text without its letters, e.g. "12a.5" gives "12.5".
        /// </summary>
        public static string RemoveAlphabetsFromString(this string text)
        {
            return text == null ? null : new string(text.Where(c => !char.IsLetter(c)).ToArray());
        }

        public static string GenerateItemName(this string name, string unit, string color, string size)
        {
            return Functions.GenerateItemName(name, unit, color, size);
        }

        /// <summary>
        /// Same calendar day, whatever the times.
        /// </summary>
        public static bool EqualDate(this DateTime date, DateTime other)
        {
            return date.Date == other.Date;
        }

        #endregion

        #region Formats and permissions

        /// <summary>
        /// Composite number format of a currency, e.g. "{0:#,##0.##}" for two decimal places.
        /// </summary>
        public static string GetDecFormat(this string currid)
        {
            return Functions.GetDecFormat(currid);
        }

        /// <summary>
        /// Whether the current user's level allows the status on the form id (read when no status
        /// is given).
        /// </summary>
        public static bool IsAccessPermission(this string formid, Models.PermissionStatus status = Models.PermissionStatus.Read, DateTime? datacreate_date = null)
        {
            return Functions.IsAccessPermission(formid, status, datacreate_date);
        }

        #endregion

        #region Tasks

        /// <summary>
        /// Runs a task without awaiting it; an exception it throws goes to onException, or to the
        /// log when none is given, instead of being lost or ending the program.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, bool continueOnCapturedContext = false, Action<Exception> onException = null)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex)
            {
                if (onException != null)
                    onException(ex);
                else
                    Logger.Log(ex, nameof(SafeFireAndForget));
            }
        }

        #endregion
    }
}
