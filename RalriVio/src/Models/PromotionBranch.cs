/*
 * Adds nothing to Model.promotion_branch beyond a type name in RalriVio.Models.
 */
namespace RalriVio.Models
{
    public class PromotionBranch : Model.promotion_branch
    {
    }
}
