/*
 * Program option row keyed on the string optionid for sqlite-net.
 */
using Model;

namespace RalriVio.Models
{
    public class ProgramOption : Model.program_option
    {
        [SQLite.PrimaryKey]
        public override string optionid { get; set; }
    }
}
