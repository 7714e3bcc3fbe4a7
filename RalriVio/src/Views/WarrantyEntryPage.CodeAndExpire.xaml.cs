/*
 * Builds the product-code and expiry-date parts of the warranty entry page in code. Popup pickers
 * write a chosen product code into an Entry, or a chosen expiry balance into one row's date picker
 * and quantity. Row handlers delete product codes and add or delete expiry rows. Server lookups
 * fill All_Item_Product_Codes and Item_Expire_Balances; ResyncItemProductCodes then narrows the
 * product codes to those not taken elsewhere. Each handler uses an IsTapped flag to ignore repeat
 * taps; the popups clear theirs in Disappearing, and the row handlers clear theirs before
 * returning.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using static Model.report;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarrantyEntryPage : ContentPage
    {
        #region Product Code
        /// <summary>
        /// The guard flag stays set while the popup is open and is cleared only by the Disappearing
        /// handler below, so a second tap on the icon is ignored until the popup closes.
        /// </summary>
        private async Task OpenProductCodePopup(Entry entry)
        {
            if (IsTappedSerialCodeIcon)
                return;
            else
                IsTappedSerialCodeIcon = true;


            var cvProductCode = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each item is bound with the path ".", so the item itself is the label text;
                    // the items in Item_Product_Codes are plain code strings.
                    var labelText = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"]
                    };
                    labelText.SetBinding(Label.TextProperty, ".");

                    var stackLayout = new StackLayout
                    {
                        Padding = 10,
                        Spacing = 0,
                        Children =
                        {
                            labelText
                        }
                    };

                    return stackLayout;
                })
            };

            // Both bindings name this page as their source, so they read the page's properties
            // whatever BindingContext the popup has. The height comes from
            // ProCodeExpireListHeight, which GetExpireDateData also sets.
            cvProductCode.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(Item_Product_Codes), source: this));
            cvProductCode.SetBinding(VisualElement.HeightRequestProperty, new Binding(nameof(ProCodeExpireListHeight), source: this));
            cvProductCode.SelectionChanged += async (sd, er) =>
            {
                // SelectionChanged can also fire with an empty selection; such events are ignored
                // instead of overwriting the entry.
                if (er.CurrentSelection == null || er.CurrentSelection.Count < 1)
                    return;
                var selectedProdCode = er.CurrentSelection.First() as string;
                if (selectedProdCode == null)
                {
                    await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                    return;
                }
                // The code goes into the Entry the caller passed. PopAsync then closes the popup,
                // and its Disappearing handler resets IsTappedSerialCodeIcon.
                entry.Text = selectedProdCode;
                await PopupNavigation.Instance.PopAsync();
            };

            var stackLayout = new StackLayout
            {
                Padding = 10,
                Children =
                {
                    cvProductCode
                }
            };

            // This button sets no Text, so its look and caption come only from the CancelButton
            // style.
            var btProductCodeClose = new MyButton
            {
                Style = (Style)Application.Current.Resources["CancelButton"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 10),
            };
            btProductCodeClose.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };

            var frame = new Frame
            {
                Content = new StackLayout { Children = { stackLayout, btProductCodeClose } },
                BackgroundColor = Color.White,
                Margin = 10,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 400
            };

            var popUpPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame,
            };

            // Disappearing fires however the popup closes, whether by a selection, the close
            // button or another dismissal, so the guard flag is always reset on close.
            popUpPage.Disappearing += (sd, er) => IsTappedSerialCodeIcon = false;

            await PopupNavigation.Instance.PushAsync(popUpPage);
        }

        /// <summary>
        /// Removes one copy of the tapped product code. The IsTapped flag is cleared on every exit
        /// path, including when the parameter is not a warranty_detail_product_code.
        /// </summary>
        private void OnProCodeDelButtonCommand(object obj)
        {
            if (IsTappedProCodeRowDelete)
                return;
            else
                IsTappedProCodeRowDelete = true;

            var deletedRow = obj as warranty_detail_product_code;
            if (deletedRow == null)
            {
                IsTappedProCodeRowDelete = false;
                return;
            }

            // This collects every row with the same detail id and the same code, that is, the
            // tapped row and its duplicates.
            var codeList = ProductCodes.Where(pc => pc.warrantydetailid == deletedRow.warrantydetailid && pc.product_code == deletedRow.product_code).ToList();
            if (codeList.Count > 0)
            {
                // Only one duplicate is dropped. For example, codes [A, A, B] for one detail with
                // A deleted: codeList becomes [A]. The next line filters ProductCodes to [B], and
                // the result of Add is [B, A]. The remaining duplicates therefore move to the end,
                // and rows of other detail ids are not kept by the filter.
                codeList.RemoveAt(0);
                ProductCodes = ProductCodes.Where(pc => pc.warrantydetailid == deletedRow.warrantydetailid && pc.product_code != deletedRow.product_code).ToArray();
                ProductCodes = ProductCodes.Add(codeList.ToArray());
            }

            IsTappedProCodeRowDelete = false;
        }

        /// <summary>
        /// Each row takes 65 units, so 3 codes give a height of 195 and an empty array gives 0.
        /// </summary>
        private void CalculateProductCodeLvHeight() =>
            ProductCodeListHeight = 65 * ProductCodes.Length;

        /// <summary>
        /// Without a server connection it returns quietly and leaves All_Item_Product_Codes
        /// unchanged. A null API result sets the list to null, and exceptions are shown in an error
        /// dialog instead of being rethrown.
        /// </summary>
        private async Task GetProductCodeData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer())
                {
                    return;
                }

                var product_codes = await APIAccess.report.Get_Product_Code_By_Item_Warehouse(itemid, warehouseid);
                All_Item_Product_Codes = product_codes?.ToList();
            }
            catch (Exception err)
            {
                await AlertDialog.ShowErrorDialog(err.Message);
            }
        }

        /// <summary>
        /// Builds a list of codes to exclude from the codes for this item and warehouse. It holds
        /// the codes used by other detail lines of the same item plus the custom_product_codes
        /// passed in.
        /// </summary>
        private void ResyncItemProductCodes(Guid itemid, Guid warrantydetailid, warranty_detail_product_code[] custom_product_codes)
        {
            var alreadySelected_product_codes = new List<string>();

            if (WarrantyDetailList != null && WarrantyDetailList.Count > 0)
            {
                // The current detail line is skipped here, so its own saved codes are not excluded
                // by this step; only the codes passed in can exclude them.
                var existDetails = WarrantyDetailList.Where(d => d.itemid == itemid && d.warrantydetailid != warrantydetailid);
                if (existDetails.Any())
                    alreadySelected_product_codes.AddRange(existDetails.SelectMany(d => d.warranty_detail_product_codes.Select(pc => pc.product_code)));

            }

            // The passed codes are excluded whether or not WarrantyDetailList has entries.
            if (custom_product_codes != null)
                alreadySelected_product_codes.AddRange(custom_product_codes.Select(d => d.product_code));

            // Within this method Item_Product_Codes is always replaced by a new list (FindAll or
            // ToList), so this Clear empties only the old instance. For example, All = [A, B, C],
            // another detail uses B and the custom codes hold C, which leaves [A].
            Item_Product_Codes?.Clear();
            // When nothing needs excluding, Item_Product_Codes becomes an unfiltered copy of
            // All_Item_Product_Codes rather than the same list instance.
            Item_Product_Codes = alreadySelected_product_codes.Count > 0 ? All_Item_Product_Codes?.FindAll(d => !alreadySelected_product_codes.Contains(d)) : All_Item_Product_Codes?.ToList();
        }
        #endregion

        #region Expire Date
        private warranty_detail_expire GetNewObjExpireDate()
        {
            var line = Expires != null && Expires.Length > 0 ? Expires.Max(p => p.expireline) + 1 : 1;
            return new warranty_detail_expire
            {
                warrantydetailid = SelectedDetail.warrantydetailid,
                expire = DateTime.Today,
                qty = 1,
                expireline = line
            };
        }

        /// <summary>
        /// Returns the expiry section: a header with a line under it, the row list and an add
        /// button. Each row shows a date, a quantity, a pick icon and a delete button.
        /// </summary>
        private StackLayout InitializeExpireView()
        {
            var labelText = new Label() { Text = AppResources.ExpireDates };
            labelText.Style = (Style)Application.Current.Resources["TextStyle"];

            var lineBox = new BoxView
            {
                Color = Color.Black,
            };
            lineBox.Style = (Style)Application.Current.Resources["LinkLine"];

            var stackLayout = new StackLayout
            {
                Children = { labelText, lineBox },
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 10,
            };
            var cvExpire = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemTemplate = new DataTemplate(() =>
                {
                    var dpExpireDate = new DatePicker
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Format = variables._default_date_format
                    };
                    // The date and quantity bind by path to the row's warranty_detail_expire item,
                    // which is the BindingContext the CollectionView gives each row.
                    dpExpireDate.SetBinding(DatePicker.DateProperty, "expire");

                    var neExpireQty = new NumericEntry
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    neExpireQty.SetBinding(NumericEntry.NumberValueProperty, "qty");

                    var image = new Image
                    {
                        WidthRequest = 40,
                        HeightRequest = 40,
                        Source = "edit_options.png",
                        VerticalOptions = LayoutOptions.StartAndExpand,
                    };
                    image.Effects.Add(new TintImageEffect
                    {
                        TintColor = Color.Black
                    });

                    var imageTabGesture = new TapGestureRecognizer();
                    // The popup receives this row's own picker and quantity entry, so a selection
                    // changes only the row that was tapped. With no expiry balances loaded, an
                    // information dialog is shown instead.
                    imageTabGesture.Tapped += async (sd, er) =>
                    {
                        if (Item_Expire_Balances == null || Item_Expire_Balances.Count < 1)
                        {
                            await AlertDialog.ShowInformationDialog("No expiry date exists.");
                            return;
                        }
                        await OpenExpireDatePopup(dpExpireDate, neExpireQty);
                    };
                    image.GestureRecognizers.Add(imageTabGesture);

                    // On iOS the button gets a 5-unit bottom margin; other platforms get none.
                    var expireDeleteBtn = new MyButton
                    {
                        WidthRequest = 40,
                        HeightRequest = 40,
                        BackgroundColor = Color.Red,
                        ImageSource = ImageSource.FromFile("delete.png"),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Command = new Command(OnExpireDelButtonCommand),
                        Margin = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? new Thickness(0, 0, 0, 5) : 0
                    };
                    // The parameter is the row item itself, so OnExpireDelButtonCommand receives
                    // the warranty_detail_expire to remove.
                    expireDeleteBtn.SetBinding(Button.CommandParameterProperty, ".");

                    var gridLayout = new Grid
                    {
                        // Columns
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition {Width = new GridLength(40)},
                            new ColumnDefinition {Width = new GridLength(40)},
                        },
                        RowSpacing = 0,
                        ColumnSpacing = 10,
                        Children =
                        {
                            { dpExpireDate, 0, 0 },
                            { neExpireQty, 1, 0 },
                            { image, 2, 0 },
                            { expireDeleteBtn, 3, 0 }
                        }
                    };

                    var stackLayoutRow = new StackLayout
                    {
                        Children = { gridLayout },
                        Padding = new Thickness(0, 15, 0, 0)
                    };

                    return stackLayoutRow;
                })
            };

            // These string-path bindings have no source, so they resolve against the
            // BindingContext this view inherits, unlike the popups that bind to this page.
            cvExpire.SetBinding(ItemsView.ItemsSourceProperty, "Expires");
            cvExpire.SetBinding(VisualElement.HeightRequestProperty, nameof(ExpireListHeight));

            var addExpireBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                Text = AppResources.AddExpireDate,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            addExpireBtn.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn)
                    return;
                else
                    IsTappedAddBtn = true;

                // The result of Add is assigned back to Expires, which replaces the array, and the
                // guard flag blocks a second add while this runs.
                Expires = Expires.Add(new[] { GetNewObjExpireDate() });

                IsTappedAddBtn = false;
            };

            return new StackLayout
            {
                Children = { stackLayout, cvExpire, addExpireBtn },
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 0
            };
        }

        /// <summary>
        /// Works like the product-code popup, but lists expiry balances and writes both a date and
        /// a quantity into the row controls passed in.
        /// </summary>
        private async Task OpenExpireDatePopup(DatePicker dpExpireDate, NumericEntry qtyEntry)
        {
            if (IsTappedExpireDateIcon)
                return;
            else
                IsTappedExpireDateIcon = true;


            var cvExpireDate = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var expireDateText = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"]

                    };
                    // The date uses Variables.DateFormat; the balance is shown in parentheses with
                    // the quantity decimal format from the options.
                    expireDateText.SetBinding(Label.TextProperty, $"expire", BindingMode.Default, null, Variables.DateFormat);

                    var expireBalanceText = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"]
                    };
                    expireBalanceText.SetBinding(Label.TextProperty, $"balance", BindingMode.Default, null, $" ( {Options.options.QtDecFormat} )");

                    var stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 10,
                        Spacing = 0,
                        Children =
                        {
                            expireDateText,
                            expireBalanceText,
                        }
                    };

                    return stackLayout;
                })
            };

            cvExpireDate.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(Item_Expire_Balances), source: this));
            cvExpireDate.SetBinding(VisualElement.HeightRequestProperty, new Binding(nameof(ProCodeExpireListHeight), source: this));
            cvExpireDate.SelectionChanged += async (sd, er) =>
            {
                if (er.CurrentSelection == null || er.CurrentSelection.Count < 1)
                    return;

                var selectedExpireBalance = er.CurrentSelection.First() as item_expire_balance;
                if (selectedExpireBalance == null)
                {
                    await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                    return;
                }

                // If the balance is above 1, the quantity is what is still needed, capped at the
                // balance. For example, Qty 10, and all rows summing to 7 including this row's 2,
                // leaves 10 − (7 − 2) = 5. A balance of 3 then gives 3. If the balance is 1 or
                // less, it is used as it is.
                decimal tempQty = 0;
                if (selectedExpireBalance.balance > 1)
                {
                    // The row's current share is taken from the quantity entry's value, not from
                    // the row object, so the entry is expected to show the row's qty.
                    tempQty = Qty - (Expires.Sum(d => d.qty) - qtyEntry.NumberValue);
                    tempQty = tempQty <= selectedExpireBalance.balance ? tempQty : selectedExpireBalance.balance;
                }
                else
                {
                    tempQty = selectedExpireBalance.balance;
                }

                // The values pass through Functions.CloneObj before being set on the row's
                // controls. Closing the popup afterwards resets IsTappedExpireDateIcon.
                dpExpireDate.Date = Functions.CloneObj<DateTime>(selectedExpireBalance.expire);
                qtyEntry.NumberValue = Functions.CloneObj<decimal>(tempQty);
                await PopupNavigation.Instance.PopAsync();
            };

            var stackLayout = new StackLayout
            {
                Padding = 10,
                Children =
                {
                    cvExpireDate
                }
            };

            var btCostCenterClose = new MyButton
            {
                Style = (Style)Application.Current.Resources["CancelButton"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 10),
            };
            btCostCenterClose.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };

            var frame = new Frame
            {
                Content = new StackLayout { Children = { stackLayout, btCostCenterClose } },
                BackgroundColor = Color.White,
                Margin = 10,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 400
            };

            var popUpPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame,
            };

            popUpPage.Disappearing += (sd, er) => IsTappedExpireDateIcon = false;

            await PopupNavigation.Instance.PushAsync(popUpPage);
        }

        /// <summary>
        /// Same connection check and error handling as GetProductCodeData. The popup list height is
        /// set to 45 units per balance, so 4 balances give 180.
        /// </summary>
        private async Task GetExpireDateData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer())
                {
                    return;
                }

                var item_expires = await APIAccess.report.Get_Item_Expire_By_Item_Warehouse(itemid, warehouseid);
                Item_Expire_Balances = item_expires?.ToList();
                ProCodeExpireListHeight = 45 * Item_Expire_Balances.Count;
            }
            catch (Exception err)
            {
                await AlertDialog.ShowErrorDialog(err.Message);
            }
        }

        /// <summary>
        /// Removes exactly one expiry row. The guard flag is cleared on every exit path, including
        /// when the parameter is not a warranty_detail_expire.
        /// </summary>
        private void OnExpireDelButtonCommand(object obj)
        {
            if (IsTappedExpireRowDelete)
                return;
            else
                IsTappedExpireRowDelete = true;

            var deletedRow = obj as warranty_detail_expire;
            if (deletedRow == null)
            {
                IsTappedExpireRowDelete = false;
                return;
            }
            Expires = Expires.Where(pc => pc.warrantydetailid == deletedRow.warrantydetailid && pc.expireline != deletedRow.expireline).ToArray();

            IsTappedExpireRowDelete = false;
        }
        #endregion
    }
}
