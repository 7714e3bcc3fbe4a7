/*
 * Plain x/y point shapes for charts: line and pie points use a string x, bar points use a DateTime
 * x, and all three use a decimal y.
 */
using System;

namespace Model
{
	public class line_chart
	{
        public string x { get; set; }
        public decimal y { get; set; }

    }
    public class bar_chart
	{
        public DateTime x { get; set; }
        public decimal y { get; set; }

    }

    public class pie_chart
	{
        public string x { get; set; }
        public decimal y { get; set; }
    }
}
