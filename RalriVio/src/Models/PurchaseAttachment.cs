/*
 * Adds nothing to Model.purchase_attachment beyond a type name in RalriVio.Models.
 */
namespace RalriVio.Models
{
    public class PurchaseAttachment : Model.purchase_attachment
    {
    }
}
