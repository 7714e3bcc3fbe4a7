/*
 * An item with a group name and an ApiEndPoint string added.
 */
namespace Model
{
    public class marketplace_item : item
    {
        public string group_name { get; set; }
        public string ApiEndPoint { get; set; }
    }
}
