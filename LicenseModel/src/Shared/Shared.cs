using System.Text.RegularExpressions;

namespace LicenseModel.Shared
{
    /// <summary>
    /// Sort field and direction of a paged query.
    /// </summary>
    public class SortInfo
    {
        public string SortField { get; set; }
        public bool SortDesc { get; set; }
    }

    /// <summary>
    /// Paging totals of a paged reply.
    /// </summary>
    public class PageInfo
    {
        public int PgNo { get; set; }
        public int PageCount { get; set; }
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// Free-form query: the field to search and the text to look for.
    /// </summary>
    public class QueryInfo
    {
        public string Field { get; set; }
        public string Value { get; set; }
    }

    public static class Functions
    {
        /// <summary>
        /// True for a single address of the form local@domain.tld (no spaces, one @, a dot in
        /// the domain part).
        /// </summary>
        public static bool IsEmailValid(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");
        }
    }
}
