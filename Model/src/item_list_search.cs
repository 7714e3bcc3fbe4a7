/*
 * Pairs an item with one of its branch limit rows, and supplies three IComparer classes that sort
 * such pairs by the item's code, name or barcode. Each key is built as in the item comparers:
 * costing_sorting_no is appended as text, and the result is compared case-insensitively.
 */
using System.Collections;
using System.Collections.Generic;

namespace Model
{
    public class item_list_search
    {
        public item itu { get; set; }
        public item_branch_limit ibl { get; set; }
    }

    public class ItemListSearchComparer_ItemCode : IComparer
    {
        public int Compare(object x, object y)
        {
            item_list_search ills1 = (item_list_search)x;
            item_list_search ills2 = (item_list_search)y;

            CaseInsensitiveComparer c = new CaseInsensitiveComparer();
            // Reads only through itu, so ibl plays no part in sorting. A pair with a null itu
            // throws NullReferenceException, and any other object type throws
            // InvalidCastException.
            return c.Compare(ills1.itu.item_code + ills1.itu.costing_sorting_no, ills2.itu.item_code + ills2.itu.costing_sorting_no);
        }
    }

    public class ItemListSearchComparer_ItemName : IComparer
    {
        public int Compare(object x, object y)
        {
            item_list_search ills1 = (item_list_search)x;
            item_list_search ills2 = (item_list_search)y;

            CaseInsensitiveComparer c = new CaseInsensitiveComparer();
            return c.Compare(ills1.itu.item_name + ills1.itu.costing_sorting_no, ills2.itu.item_name + ills2.itu.costing_sorting_no);
        }
    }

    public class ItemListSearchComparer_Barcode : IComparer
    {
        public int Compare(object x, object y)
        {
            item_list_search ills1 = (item_list_search)x;
            item_list_search ills2 = (item_list_search)y;

            CaseInsensitiveComparer c = new CaseInsensitiveComparer();
            return c.Compare(ills1.itu.barcode + ills1.itu.costing_sorting_no, ills2.itu.barcode + ills2.itu.costing_sorting_no);
        }
    }
}
