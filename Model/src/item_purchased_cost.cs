/*
 * Keyed by itemid. Holds a line amount and cost parts: two transport fields, duty, license, bank,
 * clearing, labour, loading, commercial, income and other, with their own currency in dcurrid.
 * currid, curr_rate, qty, mmk_costperqty and lastpurchasedate carry Ignore, which sets them apart
 * from the other fields.
 */
using System;
namespace Model
{
    public class item_purchased_cost : common_field
    {
        [PrimaryKey]
        public Guid itemid { get; set; }
        [Ignore]
        public string currid { get; set; }
        [Ignore]
        public decimal curr_rate { get; set; }
        public decimal lineamount { get; set; }
        [Ignore]
        public decimal qty { get; set; }

        public decimal transport_cost1 { get; set; }
        public decimal transport_cost2 { get; set; }
        public decimal duty_cost { get; set; }
        public decimal other_cost { get; set; }
        public string dcurrid { get; set; }
        public decimal license { get; set; }
        public decimal bank { get; set; }
        public decimal clearing { get; set; }
        public decimal labour { get; set; }
        public decimal loading { get; set; }
        public decimal commercial { get; set; }
        public decimal income { get; set; }

        [Ignore]
        public decimal mmk_costperqty { get; set; }
        [Ignore]
        public DateTime? lastpurchasedate { get; set; }
    }
}
