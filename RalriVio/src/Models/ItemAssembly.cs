/*
 * Pairs an assembly component with its item and name; f_a_qty formats a_qty with the decimal
 * places held in Options.options.SDECP.
 */
using RalriVio.Globals;
using Model;

namespace RalriVio.Models
{
    public class ItemAssembly : item_assembly
    {
        public Item a_item { get; set; }
        public string itemname { get; set; }
        public string f_a_qty => Functions.GetNumberFormattedString(a_qty, Options.options.SDECP);
    }
}
