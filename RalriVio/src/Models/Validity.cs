/*
 * Pairs an isValid flag, false by default, with an errMsg string that is null until set.
 */
namespace RalriVio.Models
{
    public class Validity
    {
        public bool isValid { get; set; }
        public string errMsg { get; set; }
    }
}
