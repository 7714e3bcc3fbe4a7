namespace APIAccess.Shared
{
    /// <summary>
    /// Reads the optimized customer item discount reply: rows of values in the order customerid,
    /// itemid, discount, discount_amount, as MyJsonConverter reads them.
    /// </summary>
    public class ItemDiscountConverter : MyJsonConverter<Model.sale_customer_item_discount>
    {
    }
}
