namespace RalriVio.Models
{
    /// <summary>
    /// Local subtype of the shared tag_data model with no additions.
    /// </summary>
    public class TagData : Model.tag_data
    {
    }
}
