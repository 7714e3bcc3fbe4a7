/*
 * Route model that inherits every member of its base unchanged.
 */
using SQLite;

namespace RalriVio.Models
{
    public class Route : Model.route
    {
    }
}
