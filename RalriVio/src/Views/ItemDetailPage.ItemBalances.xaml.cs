/*
 * Fills the stock-balance grid with one row per warehouse available to the current user, showing
 * the warehouse name and the item's stock balance as of the end of today. It runs only when the
 * server is reachable, the MsSsb option is on and the item has an id. For each warehouse id, the
 * balance and the warehouse record are fetched one after the other, and a row is added only when
 * the warehouse record is found.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        private async Task GetItemBalances()
        {
            try
            {
                if (await Functions.IsConnectedWithServer() && Options.options.MsSsb)
                {
                    if (this.Item is Item item && item.itemid != null)
                    {
                        Model.Query2DateParameter parameters = new Model.Query2DateParameter()
                        {
                            startDate = DateTime.Now,
                            endDate = new DateTime(
                            DateTime.Now.Year,
                            DateTime.Now.Month,
                            DateTime.Now.Day,
                            23,
                            59,
                            59)
                        };
                        var warehouses = new List<Guid>();
                        // The user's own warehouses come first, and the default warehouse is
                        // appended only if it is not already among them, so no warehouse gets two
                        // rows. For example, [A, B] with default C gives [A, B, C], while default
                        // A gives [A, B].
                        if (Variables.CurrentUser?.warehouses != null
                            && Variables.CurrentUser?.warehouses.Length > 0)
                        {
                            warehouses.AddRange(Variables.CurrentUser?.warehouses);
                            if (Variables.CurrentUser?.default_warehouseid != null
                                && !Variables.CurrentUser.warehouses.Any(d => d == Variables.CurrentUser?.default_warehouseid))
                                warehouses.Add((Guid)Variables.CurrentUser.default_warehouseid);
                        }
                        else
                        {
                            // With no warehouse list, only the default warehouse is queried. With
                            // neither a list nor a default, nothing is shown.
                            if (Variables.CurrentUser?.default_warehouseid != null)
                                warehouses.Add((Guid)Variables.CurrentUser.default_warehouseid);
                        }

                        if (warehouses.Count > 0)
                        {
                            // Counts only the rows actually added, so a warehouse that is skipped
                            // leaves no empty grid row.
                            int row = 0;
                            // Cut-off at 23:59:59 of the current day, so the balance covers all of
                            // today's dates.
                            DateTime datetime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                            foreach (Guid warehouseItem in warehouses)
                            {
                                // A null response leaves ib null, and the label below then shows
                                // zero.
                                ItemBalance ib = (await APIAccess.item.GetItemBalanceByWarehouse(this.Item.itemid, warehouseItem, datetime))?.ToDerived<Model.item_balance, Models.ItemBalance>();
                                var warehouse = await ObjectDataManager.GetWarehouse(warehouseItem);

                                if (warehouse != null)
                                {
                                    gridStockBalance.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                                    Label lblBranch = new Label() { Text = warehouse.name };
                                    lblBranch.Style = (Style)Application.Current.Resources["TextStyle"];
                                    lblBranch.LineBreakMode = LineBreakMode.CharacterWrap;

                                    Label lblSB = new Label() { Text = Functions.GetNumberFormattedString(ib?.stock_balance ?? 0, Options.options.SDECP, null) };
                                    lblSB.Style = (Style)Application.Current.Resources["TextStyle"];

                                    gridStockBalance.Children.Add(lblBranch, 0, row);
                                    gridStockBalance.Children.Add(lblSB, 1, row);

                                    row += 1;

                                    ib = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is shown. Rows added before the failure stay in the grid.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
