/*
 * Plain header and value pair with no behaviour of its own.
 */
namespace RalriVio.Models
{
    public class ItemInfoView
    {
        public string headername { get; set; }
        public string value { get; set; }
    }
}
