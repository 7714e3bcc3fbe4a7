/*
 * Category and item listing shapes: CategoryParam and ItemParam carry filters with PgNo, and the
 * result classes wrap Category, Item or ItemWithColor collections with the members inherited from
 * PageInfo. CategoryWithSeller and CategoryWithSellerCount extend Category with either the full
 * seller list or just a count.
 */
using LicenseModel.Shared;
using System;
using System.Collections.Generic;

namespace LicenseModel
{
    public class CategoryParam : SortInfo
    {
        public string Name { get; set; }
        public int PgNo { get; set; }
    }
    public class ItemParam : SortInfo
    {
        public Guid? CategoryId { get; set; }
        public IEnumerable<Guid> SubCategoryIds { get; set; }
        public IEnumerable<Guid> SubCategoryGroupIds { get; set; }
        public string Name { get; set; }
        public int PgNo { get; set; }
        /// <summary>
        /// ItemParam is the only parameter class here with its own RowsInPage; CategoryId is
        /// nullable, and the two id lists may be null or empty.
        /// </summary>
        public int RowsInPage { get; set; }
    }

    public class CategoryResult : PageInfo
    {
        public IEnumerable<Category> Categories { get; set; }
    }

    public class CategoryWithSellerResult
    {
        public IEnumerable<CategoryWithSeller> CategoryWithSellers { get; set; }
    }
    public class CategoryWithSeller: Category
    {
        public IEnumerable<Seller> Sellers { set; get; }
    }

    public class CategoryWithSellerCount : Category
    {
        public int SellerCount { set; get; }
    }

    public class ItemResult : PageInfo
    {
        public IEnumerable<Item> Items { get; set; }
    }

    public class ItemWithColorResult : PageInfo
    {
        public IEnumerable<ItemWithColor> Items { get; set; }
    }
}
