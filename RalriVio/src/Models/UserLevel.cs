/*
 * Excludes a user level's permissions array from the sqlite-net table mapping and gives
 * user_level_permission a name here.
 */
using Model;
using SQLite;
using IgnoreAttribute = SQLite.IgnoreAttribute;

namespace RalriVio.Models
{
    public class UserLevel : user_level
    {
        [Ignore]
        public override user_level_permission[] permissions { get => base.permissions; set => base.permissions = value; }
    }

    public class UserPermission : user_level_permission
    {

    }
}
