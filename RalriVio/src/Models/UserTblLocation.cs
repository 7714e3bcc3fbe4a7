/*
 * Names user_tbl_location here and adds a plain dirty flag in its Sync subclass.
 */
namespace RalriVio.Models
{
    public class UserTblLocation : Model.user_tbl_location
    {
    }

    public class UserTblLocationSync : UserTblLocation
    {
        public bool dirty { get; set; }
    }
}
