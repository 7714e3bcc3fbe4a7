/*
 * Adds nothing to Model.offday beyond a type name in RalriVio.Models.
 */
namespace RalriVio.Models
{
    public class OffDay : Model.offday
    {
    }

}
