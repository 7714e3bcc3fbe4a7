/*
 * Maps user form rows with the string formid as their sqlite-net primary key.
 */
using Model;
using SQLite;
using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;

namespace RalriVio.Models
{
    public class UserForm : user_form
    {
        [PrimaryKey]
        public override string formid { get; set; }
    }
}
