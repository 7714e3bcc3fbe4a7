/*
 * Plain holder of a label type, a show flag and a currency id.
 */
namespace RalriVio.Models
{
    public class PromotionLabel
    {
        public string type { get; set; }
        public bool isshow { get; set; }
        public string currid { get; set; }
    }
}
