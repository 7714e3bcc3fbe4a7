/*
 * A nested place hierarchy: each State holds an array of District, each District an array of
 * Township, and each Township an array of City2. The arrays are never initialised, so any level
 * may be null when unset.
 */
namespace LicenseModel
{
    public class State
    {
        public string ST { get; set; }
        public string ST_PCODE { get; set; }
        public string ST_MM { get; set; }
        public string ST_RG { get; set; }

        public District[] Districts { get; set; }
    }

    public class District
    {
        public string DT { get; set; }
        public string DT_PCODE { get; set; }
        public string DT_MM { get; set; }

        public Township[] Townships { get; set; }
    }

    public class Township
    {
        public string TS { get; set; }
        public string TS_PCODE { get; set; }
        public string TS_MM { get; set; }

        public City2[] Cities{ get; set; }
    }

    public class City2
    {
        public string CT { get; set; }
        public string CT_PCODE { get; set; }
        public string CT_MM { get; set; }

    }
}
