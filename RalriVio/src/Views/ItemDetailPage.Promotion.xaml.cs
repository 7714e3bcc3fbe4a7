/*
 * Builds the promotion sections of the item detail page from promotion lists already held by the
 * page and from the current item, and adds an icon-and-label row to a separate grid for each kind.
 * The sections run in a fixed order: demand promotions, the item's own discount, a free-item gift,
 * promotions that include the item, demand discounts and demand amounts. Only the gift section
 * calls out, awaiting a lookup of the gift item. Each row's height depends on the
 * "mobileAllowPromotions" read permission, so rows stay in the grid but collapse to zero height
 * when that permission is missing.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        /// <summary>
        /// Reads Item, Item_Dict, ItemId, PriceId and the All* lists, so these must be filled
        /// before it is awaited. Each visible section also sets slPromotion visible.
        /// </summary>
        async Task InitializePromotion()
        {
            // One try covers every section, so an exception in one section skips all later
            // sections. Rows already added by earlier sections stay on screen.
            try
            {
                if (AllPromotion2List.Count > 0)
                {
                    // The row index grows only for demands that match this item, so matching
                    // demands fill consecutive grid rows with no gaps.
                    var row_idx = 0;
                    //Demand
                    foreach (var demand in AllPromotion2List)
                    {
                        // Keeps only tiers whose buy item is this item, largest buy quantity
                        // first. For example, tiers "buy 5" and "buy 10" are listed 10 first, then
                        // 5.
                        var promo_items = demand.items.Where(d => d.buyitemid == this.Item.itemid).OrderByDescending(d => d.buyqty);
                        if (promo_items.Any())
                        {
                            var iv = new IconView
                            {
                                Source = "promotion_tag.png",
                                WidthRequest = 20,
                                HeightRequest = 20,
                                Foreground = Color.FromHex("#F76707"),
                                VerticalOptions = LayoutOptions.Start,
                                Margin = new Thickness(0, 10, 0, 0)
                            };
                            // For example, name "Bulk" with customer types ["A","B"] gives "Bulk
                            // for A, B customer types" plus a newline. With one type the plural
                            // "s" is dropped.
                            var lb = new Label
                            {
                                Style = (Style)Application.Current.Resources["ItemPromotionTextStyle"],
                                Text = $"{demand.name} for " +
                                $"{string.Join(", ", demand.custypes)} customer type{(demand.custypes.Length > 1 ? "s" : "")}" + "\n"
                            };
                            // Each tier appends a tab-indented line ending in a space and newline.
                            // Pro types other than P, P+, A and FQ add nothing.
                            var lbpromotxt = "";
                            foreach (var ele in promo_items)
                            {
                                if (ele.pro_type == "P")
                                {
                                    lbpromotxt += $"\t - Buy {ele.buyqty} Save {string.Format(Globals.Options.options.DcPercentDecFormat, ele.pro_value)} % For Each \n";
                                }
                                else if (ele.pro_type == "P+")
                                {
                                    lbpromotxt += $"\t - Buy {ele.buyqty} Save {string.Format(Globals.Options.options.DcPercentDecFormat, ele.pro_value)} % Plus For Each \n";
                                }
                                else if (ele.pro_type == "A")
                                {
                                    lbpromotxt += $"\t - Buy {ele.buyqty} Save {string.Format(Globals.Options.options.DcDecFormat, ele.pro_value)} {Variables.DefaultCurrencyId} For Each \n";
                                }
                                else if (ele.pro_type == "FQ")
                                {
                                    // A free-quantity tier is skipped without any text when it has
                                    // no give item, or when that item is missing from Item_Dict.
                                    if (ele.giveitemid.HasValue)
                                    {
                                        if (Item_Dict.ContainsKey(ele.giveitemid.Value))
                                        {
                                            lbpromotxt += $"\t - Buy {ele.buyqty} Get {ele.giveqty} {Item_Dict[ele.giveitemid.Value].item_name} \n";
                                        }
                                    }
                                }
                            }
                            // Drops the last two characters, which are the trailing space and
                            // newline of the final tier line. "...For Each \n" becomes "...For
                            // Each". With no tier text, only the header's newline remains.
                            lb.Text += lbpromotxt.Length >= 2 ? lbpromotxt.Remove(lbpromotxt.Length - 2) : lbpromotxt;
                            // The permission is checked again for each row. Without read access
                            // the row is zero height, so it is hidden even though the grid is
                            // visible.
                            var rd = new RowDefinition
                            {
                                Height = Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read) ? GridLength.Auto : 0
                            };
                            gridPromotion2.RowDefinitions.Add(rd);
                            // Column 0 holds the icon and column 1 the text, on the same row
                            // index.
                            gridPromotion2.Children.Add(iv, 0, row_idx);
                            gridPromotion2.Children.Add(lb, 1, row_idx);
                            row_idx++;
                        }
                    }
                    // The grid is shown whenever the list is non-empty, even if no demand matched
                    // this item and no rows were added.
                    gridPromotion2.IsVisible = true;
                    slPromotion.IsVisible = true;
                }

                // Cleared first, so the non-empty check below reflects only this item's own
                // discount.
                this.ItemPromotionDiscount = "";

                // Only a positive value of type P, P+ or A produces text. Any other type, FQ
                // included, leaves the discount empty.
                if (this.Item.pro_value > 0)
                {
                    if (this.Item.pro_type == "P" || this.Item.pro_type == "P+" || this.Item.pro_type == "A")
                    {
                        if (this.Item.pro_type == "P" || this.Item.pro_type == "P+")
                        {
                            // The promotion type's display name is looked up by id. If no entry
                            // matches, the null-conditional yields null and nothing is printed
                            // after the number.
                            this.ItemPromotionDiscount = $"{AppResources.Discount} {string.Format(Globals.Options.options.DcPercentDecFormat, this.Item.pro_value)} {Model.variables._default_item_promotion_type.FirstOrDefault(p => p.id == this.Item.pro_type)?.name}";
                        }
                        else if (this.Item.pro_type == "A")
                        {
                            this.ItemPromotionDiscount = $"{AppResources.Discount} {string.Format(Globals.Options.options.DcDecFormat, this.Item.pro_value)} {Variables.DefaultCurrencyId}";
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(this.ItemPromotionDiscount))
                {
                    var iv = new IconView
                    {
                        Source = "promotion_tag.png",
                        WidthRequest = 30,
                        HeightRequest = 30,
                        Foreground = Color.FromHex("#F76707")
                    };
                    var lb = new Label
                    {
                        Text = this.ItemPromotionDiscount,
                        Style = (Style)Application.Current.Resources["ItemPromotionTextStyle"]
                    };
                    // The discount text can only be non-empty when pro_value is positive and the
                    // type is not FQ, so in practice only the permission decides this height.
                    var rd = new RowDefinition
                    {
                        Height = this.Item.pro_value > 0 && this.Item.pro_type != "FQ" && Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read) ? GridLength.Auto : 0
                    };
                    gridItemDiscount.RowDefinitions.Add(rd);
                    // This section has exactly one row, at index 0.
                    gridItemDiscount.Children.Add(iv, 0, 0);
                    gridItemDiscount.Children.Add(lb, 1, 0);
                    gridItemDiscount.IsVisible = true;
                    slPromotion.IsVisible = true;
                }

                // The gift item is fetched asynchronously by its id. If the lookup returns null,
                // no gift text is set here.
                if (this.Item.fqitemid.HasValue)
                {
                    //get child item
                    var ci = await ObjectDataManager.GetItem(this.Item.fqitemid.Value);
                    // pro_value is shown as the buy quantity, using the quantity format. For
                    // example, value 3, gift "Pen" and unit "pcs" read "Buy 3 Get Pen/pcs", and
                    // with no unit "Buy 3 Get Pen".
                    if (ci != null)
                        this.ItemPromotionGift = "Buy " + string.Format(Globals.Options.options.QtDecFormat, this.Item.pro_value) + " Get " + ci.item_name + (string.IsNullOrWhiteSpace(ci.unit) ? "" : "/" + ci.unit);
                }

                if (!string.IsNullOrWhiteSpace(this.ItemPromotionGift))
                {
                    var iv = new IconView
                    {
                        Source = "promotion_tag.png",
                        WidthRequest = 20,
                        HeightRequest = 20,
                        Foreground = Color.FromHex("#F76707")
                    };
                    var lb = new Label
                    {
                        Text = this.ItemPromotionGift,
                        Style = (Style)Application.Current.Resources["ItemPromotionTextStyle"]
                    };
                    // The gift row has nonzero height only when the item's pro_type is "FQ" and
                    // the permission is granted. A gift shown for any other type collapses to zero
                    // height.
                    var rd = new RowDefinition
                    {
                        Height = this.Item.pro_type == "FQ" && Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read) ? GridLength.Auto : 0
                    };
                    gridItemFOC.RowDefinitions.Add(rd);
                    gridItemFOC.Children.Add(iv, 0, 0);
                    gridItemFOC.Children.Add(lb, 1, 0);
                    gridItemFOC.IsVisible = true;
                    slPromotion.IsVisible = true;
                }

                //load promotions that contains this item
                if (AllPromotionList.Count > 0)
                {
                    var row_idx = 0;
                    foreach (var promo in AllPromotionList)
                    {
                        // A promotion is listed only if its discount is at least 1 and its item
                        // list contains this item id.
                        if (promo.discount >= 1 && promo.promotion_items.Contains(Item.itemid))
                        {
                            var iv = new IconView
                            {
                                Source = "promotion_tag.png",
                                WidthRequest = 20,
                                HeightRequest = 20,
                                Foreground = Color.FromHex("#F76707")
                            };
                            string appendStr = "";
                            string childItem = "";
                            // P and A promotions get an "off" suffix with a percent sign or the
                            // default currency id. FQ promotions instead get the gift name from
                            // Item_Dict, or an empty name when it is not found.
                            if (promo.pro_type == "P")
                            {
                                appendStr = " % off ";
                            }
                            else if (promo.pro_type == "A")
                            {
                                appendStr = $" {Globals.Variables.DefaultCurrencyId} off ";
                            }
                            else if (promo.pro_type == "FQ")
                            {
                                if (promo.fqitemid.HasValue)
                                {
                                    if (this.Item_Dict.ContainsKey(promo.fqitemid.Value))
                                    {
                                        childItem = this.Item_Dict[promo.fqitemid.Value].item_name;
                                    }
                                }
                            }
                            var lb = new Label
                            {
                                Style = (Style)Application.Current.Resources["ItemPromotionTextStyle"],
                            };
                            // For any other pro_type the label keeps no text, but its row is still
                            // added and still takes a row index.
                            if (promo.pro_type == "P" || promo.pro_type == "A")
                            {
                                // For example, name "Sale", discount 10, type P and limit 100 read
                                // "Sale 10 % off (100 <currency> buying)". A limit of 0 or less
                                // adds no bracket.
                                lb.Text = promo.name + " " + Globals.Functions.GetNumberFormattedString(promo.discount, Variables.DiscountPercentDecPlace) + appendStr + (promo.pro_limit > 0 ? ("(" + Globals.Functions.GetNumberFormattedString(promo.pro_limit, Options.options.SDECP) + " " + Variables.DefaultCurrencyId + " buying)") : "");
                            }
                            else if (promo.pro_type == "FQ")
                            {
                                lb.Text = promo.name + " Get " + childItem + (promo.pro_limit > 0 ? ("(" + Globals.Functions.GetNumberFormattedString(promo.pro_limit, Options.options.SDECP) + " " + Variables.DefaultCurrencyId + " buying)") : "");
                            }

                            var rd = new RowDefinition
                            {
                                Height = Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read) ? GridLength.Auto : 0
                            };
                            gridPromotion.RowDefinitions.Add(rd);
                            gridPromotion.Children.Add(iv, 0, row_idx);
                            gridPromotion.Children.Add(lb, 1, row_idx);
                            row_idx++;
                        }
                    }
                    gridPromotion.IsVisible = true;
                    slPromotion.IsVisible = true;
                }

                //load demand discount that contains this item
                int.TryParse(this.PriceId, out int priceid);

                // If PriceId does not parse, priceid stays 0. Discounts with no price id apply to
                // every price, and results are ordered from the highest discount down.
                var dds = AllDemandDiscountList.FindAll(dd => !dd.priceid.HasValue || dd.priceid == priceid)
                    .OrderByDescending(dd => dd.discount);
                if (dds != null && dds.Any())
                {
                    var row_idx = 0;
                    foreach (DemandDiscount dd in dds)
                    {
                        // ItemId is parsed as a Guid for each discount, and a value that does not
                        // parse throws into the outer catch. Only the first matching item line of
                        // each discount is shown.
                        var ddi = dd.demand_discount_items.FirstOrDefault(item => item.itemid == Guid.Parse(this.ItemId));
                        // Discounts that do not contain this item are skipped without using a row
                        // index.
                        if (ddi is null) continue;
                        var iv = new IconView
                        {
                            Source = "promotion_tag.png",
                            WidthRequest = 30,
                            HeightRequest = 30,
                            Foreground = Color.FromHex("#F76707")
                        };
                        // For example, discount 15 and quantity 2 read "15 % off for 2
                        // quantities". A quantity of 1 or less reads "quantity".
                        var lb = new Label
                        {
                            Text = $"{string.Format(Globals.Options.options.DcPercentDecFormat, dd.discount)} % off for {string.Format(Globals.Options.options.QtDecFormat, ddi.qty)}{(ddi.qty > 1 ? " quantities" : " quantity")}",
                            Style = (Style)Application.Current.Resources["ItemPromotionTextStyle"]
                        };
                        var rd = new RowDefinition
                        {
                            Height = Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read) ? GridLength.Auto : 0
                        };
                        gridDemandDiscount.RowDefinitions.Add(rd);
                        gridDemandDiscount.Children.Add(iv, 0, row_idx);
                        gridDemandDiscount.Children.Add(lb, 1, row_idx);
                        row_idx++;
                    }
                    // Shown whenever a discount passed the price filter, even if none of them
                    // contained this item.
                    gridDemandDiscount.IsVisible = true;
                    slPromotion.IsVisible = true;
                }
                //Load demand amount that contains this item
                var das = AllDemandAmountList.FindAll(dd => !dd.priceid.HasValue || dd.priceid == priceid)
                    .SelectMany(fda => fda.demand_amount_items)
                    .OrderByDescending(o => o.qty);

                // The items of all matching demand amounts are merged into one sequence, ordered
                // by quantity from highest down across all amounts, not within each amount.
                if (das.Any())
                {
                    var row_idx = 0;
                    foreach (var da in das)
                    {
                        // Null entries and lines for other items are skipped, so rows are numbered
                        // only over this item's lines.
                        if (da != null && da.itemid == Guid.Parse(this.ItemId))
                        {
                            var iv = new IconView
                            {
                                Source = "promotion_tag.png",
                                WidthRequest = 30,
                                HeightRequest = 30,
                                Foreground = Color.FromHex("#F76707")
                            };
                            // For example, discount 5 and quantity 3 read "5 <currency> discount
                            // for 3 quantities".
                            var lb = new Label
                            {
                                Text =
                            $"{string.Format(Globals.Options.options.DcDecFormat, da.discount)} {Variables.DefaultCurrencyId} discount for {string.Format(Globals.Options.options.QtDecFormat, da.qty)}{(da.qty > 1 ? " quantities" : " quantity")}",
                                Style = (Style)Application.Current.Resources["ItemPromotionTextStyle"]
                            };
                            var rd = new RowDefinition
                            {
                                Height = Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read) ? GridLength.Auto : 0
                            };
                            gridDemandAmount.RowDefinitions.Add(rd);
                            gridDemandAmount.Children.Add(iv, 0, row_idx);
                            gridDemandAmount.Children.Add(lb, 1, row_idx);
                            row_idx++;
                        }
                    }
                    // Shown whenever any demand amount line passed the price filter, even if none
                    // belong to this item.
                    gridDemandAmount.IsVisible = true;
                    slPromotion.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The method then returns normally, leaving
                // any sections built so far in place.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
