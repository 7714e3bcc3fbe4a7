/*
 * Three non-generic IComparer classes order item objects by code, name or barcode. Each appends
 * costing_sorting_no to the key and uses a case-insensitive, culture-aware string comparison.
 */
using System.Collections;

namespace Model
{
    public class ItemComparer_ItemCode : IComparer
    {
        public int Compare(object x, object y)
        {
            item item1 = (item)x;
            item item2 = (item)y;

            CaseInsensitiveComparer c = new CaseInsensitiveComparer();
            // The int? is concatenated as text. Code A1 with number 2 gives "A12", and with 10
            // gives "A110", which sorts first. A null number appends nothing.
            return c.Compare(item1.item_code + item1.costing_sorting_no, item2.item_code + item2.costing_sorting_no);
        }
    }

    public class ItemComparer_ItemName : IComparer
    {
        public int Compare(object x, object y)
        {
            item item1 = (item)x;
            item item2 = (item)y;

            CaseInsensitiveComparer c = new CaseInsensitiveComparer();
            return c.Compare(item1.item_name + item1.costing_sorting_no, item2.item_name + item2.costing_sorting_no);
        }
    }

    public class ItemComparer_Barcode : IComparer
    {
        public int Compare(object x, object y)
        {
            item item1 = (item)x;
            item item2 = (item)y;

            CaseInsensitiveComparer c = new CaseInsensitiveComparer();
            return c.Compare(item1.barcode + item1.costing_sorting_no, item2.barcode + item2.costing_sorting_no);
        }
    }
}
