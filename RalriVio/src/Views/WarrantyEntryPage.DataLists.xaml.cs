/*
 * Loads the page's lookup data in sequence from DataManager: warranty items, sale people, routes
 * and the warehouse dictionary; each list is cleared before refilling so repeated loads don't
 * stack entries.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.ViewModels;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;
using static Xamarin.Forms.Internals.GIFBitmap;

namespace RalriVio.Views
{
    public partial class WarrantyEntryPage : ContentPage
    {
        private async Task _loadDataList()
        {
            // A null current user and a missing default sale person id both give false here.
            IsShowSalePerson = Variables.CurrentUser?.default_salepersonid != null;

            this.DataItemList.Clear();
			var dataItemList = await DataManager.GetItems();
			// Keeps only items whose warranty flag is set, ordered by item_name.
			this.DataItemList.AddRange(
				dataItemList
					.FindAll(i => i.warranty)
					.OrderBy(d => d.item_name)
				);

			this.DataSalePersonList.Clear();
			var dataSalePersonList = await DataManager.GetSalePeople();
			this.DataSalePersonList.AddRange(dataSalePersonList);

            // DataRouteList  --------------------------------------
            this.DataRouteList.Clear();
            var dataRouteList = await DataManager.GetRouteByPermission();
            this.DataRouteList.AddRange(dataRouteList);

            // Replaces the whole dictionary rather than merging into it.
            this.Warehouse_Dict = await DataManager.GetWarehouseDictionary();
		}
    }
}
