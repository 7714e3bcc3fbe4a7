/*
 * Empty subclass of Model.city_route that adds no members.
 */
namespace RalriVio.Models
{
    public class CityRoute : Model.city_route
    {
        
    }
}
