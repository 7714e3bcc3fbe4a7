/*
 * An item with minqty and balance fields added.
 */
namespace Model
{
    public class reorder_item : item
    {
        public decimal minqty { get; set; }
        public decimal balance { get; set; }
    }
}
