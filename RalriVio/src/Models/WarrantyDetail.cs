using RalriVio.Globals;
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    /// <summary>
    /// Local warranty claim line keyed by warrantydetailid; its product codes and expiries are
    /// stored in their own tables, and the item and warehouse objects are not stored as columns.
    /// </summary>
    public class WarrantyDetail : Model.warranty_detail, INotifyPropertyChanged
    {
        private Models.Item _item;
        private Models.Warehouse _warehouse;

        [PrimaryKey]
        public override Guid warrantydetailid { get; set; }
        [Ignore]
        public override Model.warranty_detail_product_code[] warranty_detail_product_codes { get => base.warranty_detail_product_codes; set => base.warranty_detail_product_codes = value; }
        [Ignore]
        public override Model.warranty_detail_expire[] warranty_detail_expires { get => base.warranty_detail_expires; set => base.warranty_detail_expires = value; }
        [Ignore]
        public Models.Item item { get => _item; set { _item = value; OnPropertyChanged(); OnPropertyChanged(nameof(itemname)); } }
        [Ignore]
        public Models.Warehouse warehouse { get => _warehouse; set { _warehouse = value; OnPropertyChanged(); } }
        /// <summary>
        /// Built from the stored item_name, color and size plus the unit of the attached item.
        /// </summary>
        public string itemname
        {
            get => Functions.GenerateItemName(base.item_name, item?.unit, base.color, base.size);
            set { }
        }
        public bool is_serverdata { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class WarrantyDetailExpire : Model.warranty_detail_expire
    {
    }

    public class WarrantyDetailProductCode : Model.warranty_detail_product_code
    {
    }
}
