/*
 * Adds nothing to Model.promotion2_branch beyond a type name in RalriVio.Models.
 */
using Model;

namespace RalriVio.Models
{
    public class Promotion2Branch : Model.promotion2_branch
    {
    }
}
