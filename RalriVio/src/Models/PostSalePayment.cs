/*
 * Adds nothing to Model.post_sale_payment beyond a type name in RalriVio.Models.
 */
namespace RalriVio.Models
{
    public class PostSalePayment : Model.post_sale_payment
    {
    }
}
