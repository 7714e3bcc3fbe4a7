/*
 * Groups an item's child collections. None of them is initialized, so each is null until set.
 */
using System.Collections.Generic;

namespace Model
{
    public class ItemChild
    {
        public IEnumerable<item_unit_conversion> units { get; set; }
        public IEnumerable<item_multi_barcode> barcodes { get; set; }
        public IEnumerable<item_branch_limit> limits { get; set; }
        public IEnumerable<item_detail> details { get; set; }
    }
}
