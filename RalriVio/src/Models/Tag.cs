namespace RalriVio.Models
{
    /// <summary>
    /// Local subtype of the shared tag model with no additions.
    /// </summary>
    public class Tag : Model.tag
    {
    }
}
