/*
 * Pairs an item's Guid with its item code, a subset of the fields in Item.
 */
using System;

namespace LicenseModel
{
    public class ItemIdItemCode
    {
        public Guid itemid { get; set; }
        public string item_code { get; set; }
    }
}
