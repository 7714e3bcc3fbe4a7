/*
 * Holds a file name, a title and one display flag, all plain properties.
 */
namespace RalriVio.Models
{
    public class Signature
    {
        public string filename { get; set; }
        public string title { get; set; }
        public bool IsOnlyShowSignImage { get; set; }
    }
}
