/*
 * Builds the product-code part of a warranty entry page: a row template for the detail list, an
 * editor of product codes for the selected detail, a validation step, and a camera scanner popup.
 * The ProductCodes array drives the editor's list, where each row's Entry is bound to one code
 * object; the add button appends a blank object tied to SelectedDetail, and scanning or picking
 * from a list fills a row's Entry. Before saving, IsProductCodesValid checks that every code is
 * filled, that their count matches the quantity and that no code repeats. State shared across
 * these methods includes SelectedDetail, ProductCodes, Item_Product_Codes, IsTappedAddBtn and the
 * CloseSwipeView event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.Converters;
using RalriVio.Globals;
using RalriVio.ViewModels;
using Model;
using Plugin.Messaging;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
    public partial class WarrantyEntryPage : ContentPage
    {
        /// <summary>
        /// Builds the template for one detail row and assigns it to binableLayout, so each item in
        /// that layout's source gets its own row of labels plus swipe-to-delete and tap handling.
        /// </summary>
        private void InitializeDetailBody()
        {
            // The factory runs once for each item, so every row owns a separate set of controls,
            // bindings and gesture handlers.
            dataTemplate = new DataTemplate(() =>
            {
                var itemname = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                itemname.SetBinding(Label.TextProperty, "itemname");
                var itemcode = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                itemcode.SetBinding(Label.TextProperty, "item_code");
                var group = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Group, subgroup and return date are bound for visibility to IsVisibleTabletLabel
                // on the page itself (source: this), not on the item, so one page flag shows or
                // hides these columns in all rows together.
                group.SetBinding(Label.TextProperty, "item.item_group.group_name");
                group.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
                var subgroup = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                subgroup.SetBinding(Label.TextProperty, "item.item_subgroup.subgroupname");
                subgroup.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
                var qty = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                };
                // The quantity label uses Options.options.QtDecFormat as its binding StringFormat,
                // the same format used in the validation warning further down.
                qty.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);
                var returnedCus = new Image()
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // ImageConverter turns the returned_cus value into the image shown in column 4.
                returnedCus.SetBinding(Image.SourceProperty, "returned_cus", converter: new ImageConverter());
                var departed = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The return date is formatted with Variables.DateFormat.
                departed.SetBinding(Label.TextProperty, "returned_cus_date", stringFormat: Variables.DateFormat);
                departed.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));
                var bodygrid = new Grid()
                {
                    RowSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5)
                };
                bodygrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                bodygrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Six columns: 2* for name and code, the shared cold definition for columns 1, 2
                // and 5 (group, subgroup, date), and 1* each for quantity and the returned image.
                bodygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                bodygrid.ColumnDefinitions.Add(cold);
                bodygrid.ColumnDefinitions.Add(cold);
                bodygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                bodygrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                bodygrid.ColumnDefinitions.Add(cold);
                // Name and code stack in column 0 across the two auto rows; every other field sits
                // in row 0 only.
                bodygrid.Children.Add(itemname, 0, 0);
                bodygrid.Children.Add(itemcode, 0, 1);
                bodygrid.Children.Add(group, 1, 0);
                bodygrid.Children.Add(subgroup, 2, 0);
                bodygrid.Children.Add(qty, 3, 0);
                bodygrid.Children.Add(returnedCus, 4, 0);
                bodygrid.Children.Add(departed, 5, 0);

                var delImg = new Image()
                {
                    Source = ImageSource.FromFile("delete.png"),
                    WidthRequest = 50,
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                var container = new StackLayout
                {
                    Children = { delImg },
                    BackgroundColor = Color.Red,
                    WidthRequest = 60,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The delete swipe item's CommandParameter is bound to ".", so OnDelButtonCommand
                // receives the whole detail object of that row.
                SwipeItemView swipeItem = new SwipeItemView
                {
                    Content = new StackLayout
                    {
                        Padding = 0,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = { container }
                    },
                    Command = new Command(async (param) => await OnDelButtonCommand(param)),
                };
                swipeItem.SetBinding(SwipeItemView.CommandParameterProperty, ".");
                var swipeview = new SwipeView
                {
                    RightItems = new SwipeItems(new SwipeItemView[] { swipeItem }),
                    Content = bodygrid
                };
                // A tap passes both the row's item and its bodygrid to SwipeItemView_Tapped.
                var tapGesture = new TapGestureRecognizer
                {
                    Command = new Command(async (param) => await SwipeItemView_Tapped(param, bodygrid))
                };
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                swipeview.GestureRecognizers.Add(tapGesture);
                // Each row built adds its own handler, so raising CloseSwipeView closes every
                // swipe view created from this template so far.
                CloseSwipeView += () => swipeview.Close(true);
                var bodyStack = new StackLayout
                {
                    Children = { swipeview }
                };
                // The separator line sits below each row inside the divider stack, with zero
                // spacing so rows butt together.
                var lineBox = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                var divider = new StackLayout
                {
                    Children = { bodyStack, lineBox },
                    Padding = 0,
                    Spacing = 0
                };
                return divider;
            });
            BindableLayout.SetItemTemplate(binableLayout, dataTemplate);
        }
        /// <summary>
        /// Creates a code object linked to the selected detail with a null code; IsValidProductCode
        /// rejects it until the user fills it in.
        /// </summary>
        private warranty_detail_product_code GetNewObjProductCode()
            => new warranty_detail_product_code {
                warrantydetailid = SelectedDetail.warrantydetailid,
                product_code = null
            };
        /// <summary>
        /// Shows a dialog and returns false on the first failed check, so the caller only gets true
        /// when all checks pass.
        /// </summary>
        private async Task<bool> IsProductCodesValid(decimal qty)
        {
            // A known item that is not serial skips every check; when item is null the checks
            // still run.
            if (SelectedDetail.item != null && !SelectedDetail.item.serial) return true;
            if (!IsValidProductCode(ProductCodes, qty))
            {
                // Example: for qty 2 and a format printing "2", the warning reads "Please fill
                // product code for 2 quantities."; for qty 1 it ends in "quantity.".
                var o = string.Format(Options.options.QtDecFormat, qty);
                await AlertDialog.ShowWarningDialog("Please fill product code for " + o + (qty > 1 ? " quantities." : " quantity."));
                return false;
            }
            // Grouping by the code string finds exact, case-sensitive repeats; blank codes were
            // already rejected above, so only filled codes reach this check.
            if (ProductCodes.GroupBy(d => d.product_code).Any(res => res.Count() > 1))
            {
                await AlertDialog.ShowInformationDialog("Duplicate product codes exist.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true only when the array exists, no code is null or whitespace, and its length
        /// equals qty exactly. Example: qty 3 with three filled codes passes; two codes, or one
        /// blank among three, fails. A fractional qty such as 2.5 can never equal a length, and qty
        /// 0 with an empty array passes.
        /// </summary>
        public static bool IsValidProductCode(warranty_detail_product_code[] product_codes,decimal qty)
        {
            if (product_codes != null)
            {
                if (!product_codes.Any(pc => string.IsNullOrWhiteSpace(pc.product_code)))
                {
                    if (product_codes.Length == qty) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the product-code editor: a header, the list of code rows, and the add button.
        /// </summary>
        private StackLayout InitializeProCodeView()
        {
            var scanlabel = new Label()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                Text = RalriVio.Resources.AppResources.ProductCodes
            };
            var line = new BoxView
            {
                Color = Color.Black,
                Style = (Style)Application.Current.Resources["LinkLine"]
            };
            var lblstack = new StackLayout
            {
                Children = { scanlabel, line },
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 10
            };
            // The list's ItemsSource and HeightRequest are bound by path, without a source, so
            // they resolve against the BindingContext the view inherits, which must expose
            // ProductCodes and ProductCodeListHeight.
            CollectionView product_barcode_stack = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemTemplate = new DataTemplate(() =>
                {
                    Entry eProCode = new Entry
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    // Entry.Text binds two-way by default, so text typed, scanned or picked is
                    // written back to the row's product_code.
                    eProCode.SetBinding(Entry.TextProperty, "product_code");
                    var c = new IconView
                    {
                        Foreground = Color.Black,
                        WidthRequest = 40,
                        HeightRequest = 40,
                        Source = "scanner.png",
                        VerticalOptions = LayoutOptions.StartAndExpand
                    };
                    TapGestureRecognizer tapGestureRecognizercamera = new TapGestureRecognizer();
                    tapGestureRecognizercamera.Tapped += async (sd, er) =>
                    {
                        // The scanner opens only when camera permission is already granted or is
                        // granted on request; a denial returns without opening the scanner.
                        if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
                        {
                            if (!await Functions.RequestPermission<Permissions.Camera>()) return;
                        }
                        InitializeProCodeScanner(eProCode);
                    };
                    c.GestureRecognizers.Add(tapGestureRecognizercamera);

                    Image view_barcode_list = new Image
                    {
                        WidthRequest = 40,
                        HeightRequest = 40,
                        Source = "edit_options.png",
                        VerticalOptions = LayoutOptions.StartAndExpand
                    };
                    view_barcode_list.Effects.Add(new TintImageEffect { TintColor = Color.Black });
                    TapGestureRecognizer barcodetaplist = new TapGestureRecognizer();
                    barcodetaplist.Tapped += async (sd, er) =>
                    {
                        // When the detail has an itemid, the available codes are resynced first,
                        // passing the codes already entered; without one, the current
                        // Item_Product_Codes is used as is.
                        if (SelectedDetail.itemid.HasValue)
                        {
                            ResyncItemProductCodes(SelectedDetail.itemid.Value, SelectedDetail.warrantydetailid, ProductCodes);
                        }

                        // An empty or null list of available codes ends here with a notice instead
                        // of opening the popup.
                        if (Item_Product_Codes == null || Item_Product_Codes.Count < 1)
                        {
                            await AlertDialog.ShowInformationDialog("No product code exists.");
                            return;
                        }

                        // The row's Entry is handed to the popup, so the chosen code is written
                        // into that row.
                        await OpenProductCodePopup(eProCode);

                    };
                    view_barcode_list.GestureRecognizers.Add(barcodetaplist);
                    var btnbarcode_delete = new MyButton
                    {
                        WidthRequest = 40,
                        HeightRequest = 40,
                        BackgroundColor = Color.Red,
                        ImageSource = ImageSource.FromFile("delete.png"),
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Command = new Command(OnProCodeDelButtonCommand),
                        Margin = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? new Thickness(0, 0, 0, 5) : 0,
                    };
                    // The delete button passes the row's code object to OnProCodeDelButtonCommand.
                    btnbarcode_delete.SetBinding(Button.CommandParameterProperty, ".");
                    var withoutImage = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 10
                    };
                    // The Entry takes the remaining width; scan, list and delete icons each get a
                    // fixed 40-unit column.
                    withoutImage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    withoutImage.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
                    withoutImage.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
                    withoutImage.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
                    withoutImage.Children.Add(eProCode, 0, 0);
                    withoutImage.Children.Add(c, 1, 0);
                    withoutImage.Children.Add(view_barcode_list, 2, 0);
                    withoutImage.Children.Add(btnbarcode_delete, 3, 0);
                    var card = new StackLayout
                    {
                        Children = { withoutImage },
                        Padding = new Thickness(0, 15, 0, 0)
                    };
                    return card;
                })
            };
            product_barcode_stack.SetBinding(ItemsView.ItemsSourceProperty, "ProductCodes");
            product_barcode_stack.SetBinding(VisualElement.HeightRequestProperty, "ProductCodeListHeight");

            var addButton = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                Text = RalriVio.Resources.AppResources.AddProductCode,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // IsTappedAddBtn guards against re-entry; the handler is synchronous, so the flag is
            // set and cleared within one click.
            addButton.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn) return;
                IsTappedAddBtn = true;
                // The result of Add is assigned back to ProductCodes, so the property's setter
                // runs with the new array, which then holds one more blank code.
                ProductCodes = ProductCodes.Add(new warranty_detail_product_code[] { GetNewObjProductCode() });
                IsTappedAddBtn = false;
            };
            var fieldstack = new StackLayout
            {
                Children =
                {
                    lblstack,
                    product_barcode_stack,
                    addButton
                },
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 0
            };
            return fieldstack;
        }
        /// <summary>
        /// Opens a full-screen popup with a live ZXing scanner; a successful scan writes its text
        /// into the given Entry and closes the popup.
        /// </summary>
        private async void InitializeProCodeScanner(Entry entry)
        {
            var zxing = new ZXingScannerView
            {
                IsScanning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Scan results are marshalled onto the main thread because they update the Entry and
            // pop the popup.
            zxing.OnScanResult += (result) =>
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    // Clearing IsScanning on the first result makes any result already queued
                    // return early, so only one code is written and the popup is popped once.
                    if (!zxing.IsScanning) return;
                    zxing.IsScanning = false;
                    entry.Text = result.Text;
                    await PopupNavigation.Instance.PopAsync();
                });
            // The default overlay is layered over the camera view in the same grid cell.
            var zoverlay = new ZXingDefaultOverlay();
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { zxing, zoverlay }
            };
            var canclebutton = new MyButton
            {
                Style = (Style)Application.Current.Resources["CancelButton"]
            };
            // Cancel closes the popup and leaves the Entry unchanged.
            canclebutton.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            var buttonstack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Children = { canclebutton },
                Padding = new Thickness(10, 5, 10, 10)
            };
            // The scanner grid and the cancel button share a white full-screen stack inside the
            // popup page.
            var content = new PopupPage
            {
                Content = new StackLayout
                {
                    Children = { grid, buttonstack },
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                }
            };
            // Scan and cancel both pop the top popup, which is this page while it is shown.
            await PopupNavigation.Instance.PushAsync(content);
        }
    }
}
