/*
 * Fills a purchase voucher entry page from Shell navigation parameters and builds the data
 * template for its item list. Each parameter setter stores its unescaped value and then acts on
 * it. The type setter rebuilds the voucher synchronously, while the voucher id, supplier id and
 * server id setters queue their loads on the main thread. Those loads can therefore finish after
 * navigation has already set later parameters. The template shows each item either as a plain text
 * card or as an image card, chosen per item by its isshowimageview flag.
 */
using Controls = RalriVio.Controls;
using DM = RalriVio.Models;
using RalriVio.Models;
using RalriVio.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Text.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using RalriVio.Globals;
using System.Net.Http;
using Plugin.Messaging;
using System.Net.Http.Headers;
using Plugin.Media;
using Plugin.Media.Abstractions;

#pragma warning disable CS0618 // Type or member is obsolete
namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        string from = string.Empty, vtype = string.Empty, voucherid = string.Empty, supplierid = string.Empty, serverDataVoucherId;

        /// <summary>
        /// Filled by Shell navigation through the QueryProperty attributes, as on the sale entry
        /// page: a voucher id loads the local voucher, a supplier id puts that supplier on the
        /// voucher, a type starts a new voucher of that type, and a server voucher id loads it
        /// from the server.
        /// </summary>
        public string From
        {
            get => from;
            set
            {
                // A null value becomes empty, which leaves all three flags false. The checks
                // ignore case, so "Deliver" sets both IsFromVouList and IsDeliverVoucher and
                // leaves IsProformaVoucher false.
                from = Uri.UnescapeDataString(value ?? "");
                IsFromVouList = from.ToLower() == "list" || from.ToLower() == "deliver" || from.ToLower() == "delivertogate";
                IsDeliverVoucher = from.ToLower() == "deliver" || from.ToLower() == "delivertogate";
                IsProformaVoucher = from.ToLower() == "proforma";
            }
        }
        public string VType
        {
            get => vtype;
            set
            {
                // Surrounding single quotes are stripped before unescaping, so "'p'" becomes "p".
                // A missing value falls back to "p".
                vtype = value != null ? Uri.UnescapeDataString(value.Trim('\'')) : "p";
                InvType = vtype;
                // The order matters. The new voucher object is assigned first, the two collections
                // are emptied next, and only then are options read, so GetOptionsFromAttachments
                // sees the new voucher's attachments rather than the previous one's.
                AssignVoucherObj(GetNewObj());
                PurchaseAttachments.Clear();
                PurchaseVoucherDetailList.Clear();
                GetOptionsFromAttachments(PurchaseVoucher.purchase_attachments);
                DoRequirementsAfterObjectChanged();
                UpdateLockDeletePrintToolbarItemVisible(PurchaseVoucher);
            }
        }
        public string VoucherId
        {
            get => voucherid;
            set
            {
                voucherid = Uri.UnescapeDataString(value ?? "");
                // The setter returns before the load runs, because the work is queued on the main
                // thread. A null id is stored as an empty string and still queues the load.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await GetVoucherFromLocal());
            }
        }
        public string SupplierId
        {
            get => supplierid;
            set
            {
                supplierid = value != null ? Uri.UnescapeDataString(value) : "";
                // A blank id leaves the current supplier untouched.
                if (string.IsNullOrWhiteSpace(supplierid))
                    return;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Guid.Parse throws a FormatException for text that is not a GUID. The
                        // catch below turns that, and any lookup failure, into an error dialog
                        // instead of an unhandled exception in the queued callback.
                        Supplier = await Globals.ObjectDataManager.GetPurchaseSupplier(Guid.Parse(supplierid));
                        // A null lookup result clears supplierid on the voucher. The same object
                        // is then set both on the voucher and on the view model's Supplier, and
                        // the updated voucher is handed to vd again.
                        PurchaseVoucher.supplierid = Supplier?.supplierid;
                        PurchaseVoucher.purchase_supplier = viewModel.Supplier = Supplier;
                        vd.PurchaseVoucher = PurchaseVoucher;
                    }
                    catch (Exception ex)
                    {
                        await Controls.AlertDialog.ShowErrorDialog(ex.Message);
                    }
                });
            }
        }
        /// <summary>
        /// Null skips the fetch. Unlike the other parameters, the value is stored without unescaping.
        /// </summary>
        public string ServerDataVoucherId
        {
            get => serverDataVoucherId;
            set
            {
                serverDataVoucherId = value;
                // Parsing happens inside the queued callback, so a malformed id does not throw
                // from the setter itself.
                if (serverDataVoucherId != null)
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await GetVoucherFromServer(Guid.Parse(serverDataVoucherId)));
            }
        }

        /// <summary>
        /// Tapping an option label toggles its selection, as on the task entry page.
        /// </summary>
        public Command LabelTappedCommand => new Command(obj =>
        {
            if (obj is OptionValue item)
                item.IsSelected = !item.IsSelected;
        });

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application dictionary.
        /// The application indexer throws a KeyNotFoundException when neither dictionary holds the
        /// key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateItemTemplate()
        {
            // The factory runs once for each displayed item, so every item gets its own set of
            // views. The binding paths are property names looked up on that item.
            return new DataTemplate(() =>
            {
                var root = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(5, 5, 0, 0)
                };

                // Card without image
                var textFrame = new Frame
                {
                    BackgroundColor = (Xamarin.Forms.Color)FindResource("HfColor"),
                    CornerRadius = 5,
                    WidthRequest = 400,
                    Padding = new Thickness(0),
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The text card binds to the inverse of isshowimageview while the image card binds
                // to it directly, so exactly one of the two cards is visible for a given flag
                // value.
                textFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("isshowimageview", converter: (IValueConverter)FindResource("InverseBoolConverter")));

                var textContent = new StackLayout { Padding = new Thickness(5) };

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("TextStyle"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                nameLabel.SetBinding(Label.TextProperty, "itemname");
                textContent.Children.Add(nameLabel);

                var codeRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                var codeLabel = new Label
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                codeLabel.SetBinding(Label.TextProperty, "item_code");
                codeRow.Children.Add(codeLabel);
                textContent.Children.Add(codeRow);

                textFrame.Content = textContent;
                root.Children.Add(textFrame);

                // Card with image
                var imageFrame = new Frame
                {
                    Margin = new Thickness(0, 0, 0, 5),
                    CornerRadius = 10,
                    Padding = new Thickness(0),
                    WidthRequest = 170,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Shown only when the item's isshowimageview is true.
                imageFrame.SetBinding(VisualElement.IsVisibleProperty, "isshowimageview");

                var imageContent = new StackLayout { Padding = new Thickness(0) };

                var imageGrid = new Grid
                {
                    Padding = new Thickness(0),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Row 0 has a fixed height of 100 for the picture. The star row takes the
                // remaining height for the caption.
                imageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var itemImage = new Xamarin.Forms.Image { Aspect = Aspect.AspectFit };
                itemImage.SetBinding(Xamarin.Forms.Image.SourceProperty, "imgsource");
                Grid.SetRow(itemImage, 0);
                imageGrid.Children.Add(itemImage);

                var captionLayout = new StackLayout
                {
                    BackgroundColor = (Xamarin.Forms.Color)FindResource("HfColor"),
                    Spacing = 0,
                    Padding = new Thickness(5)
                };
                // The row is set before the caption is added to the grid at the end of the block,
                // placing it under the image.
                Grid.SetRow(captionLayout, 1);

                var captionName = new Label { HorizontalTextAlignment = TextAlignment.Center };
                captionName.SetBinding(Label.TextProperty, "itemname");
                captionLayout.Children.Add(captionName);

                var captionCode = new Label { HorizontalTextAlignment = TextAlignment.Center };
                captionCode.SetBinding(Label.TextProperty, "item_code");
                captionLayout.Children.Add(captionCode);

                imageGrid.Children.Add(captionLayout);
                imageContent.Children.Add(imageGrid);
                imageFrame.Content = imageContent;
                root.Children.Add(imageFrame);

                // The root always contains both cards, with the text card first. Visibility, not
                // removal, decides which one the user sees.
                return root;
            });
        }
    }
}
