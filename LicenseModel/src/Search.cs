/*
 * Search shapes: SearchParam filters by an optional char Type and a Name, and each SearchedData
 * row carries an Id, a char Type, an untyped Value and an integer Rank.
 */
using LicenseModel.Shared;
using System;
using System.Collections.Generic;

namespace LicenseModel
{
    public class SearchParam: SortInfo
    {
        public char? Type { get; set; }
        public string Name { get; set; }
        public int PgNo { get; set; }
    }
    public class SearchResult : PageInfo
    {
        public IEnumerable<SearchedData> SearchDatas { get; set; }
    }
    public class SearchedData
    {
        public string Id { get; set; }
        public char Type { get; set; }
        public object Value { get; set; }
        public int Rank { get; set; }
    }
}
