/*
 * Adds nothing to Model.promotion2_custype beyond a type name in RalriVio.Models.
 */
namespace RalriVio.Models
{
    public class Promotion2CusType : Model.promotion2_custype
    {
    }
}
