/*
 * Builds the purchase voucher entry screen in code on top of its XAML: grid rows and columns for
 * the phone and tablet layouts, an attachment grid, and a wrapping tag strip fed by the view
 * model's tag list. The PurchaseVoucher setter hands the voucher to the detail view and, through
 * ChangeColorAndVoucherType, sets the type badge and VoucherType, which AssignTitle then reads.
 * Removing an attachment card deletes its file from blob storage and the local store and drops it
 * from PurchaseAttachments. It then either deletes the record on the server or saves the voucher.
 */
using AzureBlobHelper;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Model;
using Plugin.Media;
using Plugin.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Column and row definitions are kept as fields so the instance added to a grid can be
        /// reached again; setting a field's Width or Height resizes that grid's column or row.
        /// Those without an explicit size default to one star.
        /// </summary>
        private ColumnDefinition cold = new ColumnDefinition();
        private ColumnDefinition bvcold = new ColumnDefinition();
        /// <summary>
        /// At 1.5 stars beside cold's one star, the item list gets 1.5 / 2.5 = 60% of gLayout's
        /// width.
        /// </summary>
        private ColumnDefinition itemcold = new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) };
        private ColumnDefinition multi_cold = new ColumnDefinition();
        private ColumnDefinition custom_cold = new ColumnDefinition();
        private ColumnDefinition itemunit_cold = new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) };
        private ColumnDefinition group_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition remark_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition barcode_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition expdate_remark_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition pi_multi_cold = new ColumnDefinition();
        private ColumnDefinition pi_cold = new ColumnDefinition();
        private RowDefinition landedcost_row = new RowDefinition();
        private RowDefinition detail_row = new RowDefinition();
        private RowDefinition expense_row = new RowDefinition();
        private RowDefinition attachment_row = new RowDefinition();
        private ColumnDefinition landedcost_cold = new ColumnDefinition();
        private ColumnDefinition detail_cold = new ColumnDefinition();
        private ColumnDefinition expense_cold = new ColumnDefinition();
        private ColumnDefinition attachment_cold = new ColumnDefinition();
        private RowDefinition rowd = new RowDefinition();
        /// <summary>
        /// The constructor's span of 1 is overwritten by Span = 3, so attachment cards are laid out
        /// three per row and grow downwards.
        /// </summary>
        private GridItemsLayout attachment_gridItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical) { Span = 3 };

        private Guid[] TempSelectedTags = new Guid[] { };

        /// <summary>
        /// Set by ChangeColorAndVoucherType and read by AssignTitle on non-phone devices; it stays
        /// empty until a voucher of type r, o or p is assigned.
        /// </summary>
        private string VoucherType = string.Empty;

        public PurchaseVoucherEntryViewModel viewModel;

        SecondaryToolbarMenu moreToolbarItem;
        Grid gridLandedCost;
        CollectionView lc_CollectionView;
        CollectionView PurchaseRequest_CollectionView;

        string InvType;
        bool IsTappedPayment;
        bool IsTappedDetail;
        bool IsTappedPrintPreview;
        bool IsOpenedSignaturePopup;
        bool IsVoucherDataChange;
        bool IsTappedOptionPopup;
        bool IsTappedHelp;
        bool isBusy;
        bool isTappedScanner;
        bool IsTappedAddTag;
        bool IsTappedTag;
        bool IsTappedExpensePlus;
        bool IsTappedAttach;
        bool IsTappedLandedCost;
        bool IsTappedLandedCostSave;
        bool IsTappedRequestItemListRow;
        bool IsOpenedRequestItems;
        bool IsTappedYes;
        bool IsTappedClearSelect;
        bool IsTappedSelectAll;
        bool IsFromVouList;
        bool IsDeliverVoucher;
        bool IsProformaVoucher;
        bool IsSigned;
        double DeviceWidth;

        PurchaseVoucher purchaseVoucher;
        Warehouse warehouse;
        bool isStockRemaining;
        DateTime? dueDate;
        string note;

        /// <summary>
        /// The voucher on the page. The landed-cost entries and the order-detail section bind to
        /// paths under it with this page as source, so a new voucher is announced to them.
        /// </summary>
        public PurchaseVoucher PurchaseVoucher
        {
            get => purchaseVoucher;
            set
            {
                // The field is stored before the type check runs because ChangeColorAndVoucherType
                // reads PurchaseVoucher for the proforma case.
                purchaseVoucher = value;
                // as on the sale entry page, the detail view and the type colours follow the voucher
                vd.PurchaseVoucher = value;
                // A null voucher passes a null type, which matches no branch, so the badge and
                // VoucherType keep their previous state.
                ChangeColorAndVoucherType(value?.invtype);
                OnPropertyChanged("PurchaseVoucher");
            }
        }

        // The details popup binds to these four with the page as BindingContext, and assigns them
        // after binding, so each change is announced.
        public Warehouse Warehouse
        {
            get => warehouse;
            set
            {
                warehouse = value;
                OnPropertyChanged("Warehouse");
            }
        }
        public bool IsStockRemaining
        {
            get => isStockRemaining;
            set
            {
                isStockRemaining = value;
                OnPropertyChanged("IsStockRemaining");
            }
        }
        public DateTime? DueDate
        {
            get => dueDate;
            set
            {
                dueDate = value;
                OnPropertyChanged("DueDate");
            }
        }
        public string Note
        {
            get => note;
            set
            {
                note = value;
                OnPropertyChanged("Note");
            }
        }

        public PurchaseSupplier Supplier { get; set; }
        public PurchaseVoucherDetail SelectedDetail { get; set; }
        public Command RemoveTagTappedCommand { get; set; }
        public List<string> DataPaymentTypeList { get; set; }
        /// <summary>
        /// Used as the attachment grid's items source with this page as binding source. The
        /// property raises no change notice, so assigning a new collection after the binding is
        /// made would not reach the grid; changes go through its contents.
        /// </summary>
        public ObservableRangeCollection<purchase_attachment> PurchaseAttachments { get; set; }
        public ObservableRangeCollection<Models.OptionValue> PurchaseOptionValues { get; set; }
        public ObservableRangeCollection<purchase_voucher_detail> PurchaseVoucherDetailList { get; set; }

        public PurchaseVoucherEntryPage()
        {
            InitializeComponent();

            // dynamic receipt layout
            InitializeLayout();

            // Created before the tag strip is built, because InitializeTagLayout reads
            // viewModel.DataTagList and binds to viewModel directly.
            viewModel = new PurchaseVoucherEntryViewModel();

            // XAML bindings and template items inherit the view model unless they name a Source,
            // as the tag command and attachment bindings do.
            BindingContext = viewModel;

            // Created here, ahead of InitializeAttachmentLayout further down, so the attachment
            // binding finds a collection when it first resolves.
            PurchaseAttachments = new ObservableRangeCollection<purchase_attachment>();
            PurchaseOptionValues = new ObservableRangeCollection<OptionValue>();
            PurchaseVoucherDetailList = new ObservableRangeCollection<purchase_voucher_detail>();

            DataPaymentTypeList = new List<string> { "-", "T/T", "L/C" };

            dpETDDate.Format = variables._default_date_format;
            dpETADate.Format = variables._default_date_format;

            // The view model's SecondaryToolbarCommand forwards its parameter to InitializeCommand
            // and awaits it inside the command's async lambda.
            viewModel.SecondaryToolbarCommand = new Command(async (parameter) => await InitializeCommand(parameter));
            RemoveTagTappedCommand = new Command((obj) => OnRemoveTagTappedCommand(obj));

            vd.OnDataChanged -= (string type, object obj) => OnDetailDataChanged(type, obj);
            // Every change the detail view reports, as a type string and an object, is handed to
            // OnDetailDataChanged.
            vd.OnDataChanged += (string type, object obj) => OnDetailDataChanged(type, obj);

            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                InitializePrimaryToolbarItemForIOS(); // maximum 2 primary toolbar item in ios. 'more' is auto include in shell
            }

            // dynamic landed cost layout
            InitializeLandedCostLayout();

            InitializeAttachmentLayout();

            // initialize order tag layout
            slOrderTagLayout.Children.Add(InitializeTagLayout());
        }

        /// <summary>
        /// Places fVdetail and slItems side by side in a one-row gLayout, then fills the phone tab
        /// strip and the tablet tab rows with the shared definition fields.
        /// </summary>
        void InitializeLayout()
        {
            // layout for android and ipad
            gLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gLayout.ColumnDefinitions.Add(cold);
            gLayout.ColumnDefinitions.Add(itemcold);
            gLayout.Children.Add(fVdetail, 0, 0);
            gLayout.Children.Add(slItems, 1, 0);

            // layout for iphone

            // For 4 tab with attachment
            gTabMobile.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // Two plain star columns come first, then the four tab columns whose widths live in
            // the detail, landed-cost, expense and attachment fields.
            gTabMobile.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            gTabMobile.ColumnDefinitions.Add(detail_cold);
            gTabMobile.ColumnDefinitions.Add(landedcost_cold);
            gTabMobile.ColumnDefinitions.Add(expense_cold);
            gTabMobile.ColumnDefinitions.Add(attachment_cold);

            // layout for tablet
            gTabTablet.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            // Tablet rows run star, auto, the four tab rows from the fields, then star again:
            // seven in all.
            gTabTablet.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            gTabTablet.RowDefinitions.Add(detail_row);
            gTabTablet.RowDefinitions.Add(landedcost_row);
            gTabTablet.RowDefinitions.Add(expense_row);
            gTabTablet.RowDefinitions.Add(attachment_row);
            gTabTablet.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            // item cards and option rows are built in code
            cvItem.ItemTemplate = CreateItemTemplate();
            BindableLayout.SetItemTemplate(flOptionValue, CreateOptionValueTemplate());
        }

        void InitializeAttachmentLayout()
        {
            // Each attachment becomes a 200-high FilePickerFrame showing url_att; its UnAttached
            // event carries the source used to find the attachment again.
            var dt = new DataTemplate(() =>
            {
                var frame_picker = new FilePickerFrame()
                {
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                frame_picker.SetBinding(FilePickerFrame.SourceProperty, "url_att");

                frame_picker.UnAttached += async (string filename, string source) =>
                {
                    // Matched by url_att against the event's source; with no match the index is -1
                    // and the handler does nothing, and with duplicate urls only the first entry
                    // is handled.
                    var loca = PurchaseAttachments.FindIndex((purchase_attachment d) => d.url_att == source);

                    if (loca >= 0)
                    {
                        // Read into attachment_to_delete before RemoveAt, so the later blob, local
                        // and server steps no longer depend on the list entry.
                        var attachment_to_delete = PurchaseAttachments[loca].CloneObj<purchase_attachment>();

                        // The blob is deleted only when there is a url and internet is available;
                        // offline, the blob stays while the local file and list entry are still
                        // removed.
                        if (!String.IsNullOrWhiteSpace(attachment_to_delete.url_att) && Functions.IsInternetAvailable())
                        {
                            await BlobStorage.DeleteFileAsync(attachment_to_delete.url_att);
                        }

                        // delete from local
                        Functions.DeleteAttachmentFromLocal(attachment_to_delete.aid.ToString(), attachment_to_delete.aid.ToString() + ".jpeg");

                        PurchaseAttachments.RemoveAt(loca);

                        // With a server connection the record is deleted there, and only a result
                        // above zero refreshes the voucher's dirtyat and shows the toast. Without
                        // a connection the whole voucher goes through SaveVoucher instead.
                        if (await Functions.IsConnectedWithServer())
                        {
                            if (await APIAccess.purchase_voucher.DeletePurchaseAttachment(attachment_to_delete) > 0)
                            {
                                // update dirtyat
                                var dirtyat = APIAccess.purchase_voucher.GetDirtyAt(PurchaseVoucher.voucherid);
                                // A null dirtyat from the server leaves the voucher's current
                                // value in place.
                                if (dirtyat != null)
                                {
                                    PurchaseVoucher.dirtyat = dirtyat.Value;
                                }

                                DependencyService.Get<IToast>().LongAlert("Deleted attachment.");
                            }
                        }
                        else
                        {
                            await SaveVoucher(PurchaseVoucher);
                        }
                    }
                };

                var sl = new StackLayout()
                {
                    Padding = 0,
                    Spacing = 0,
                    Margin = 0,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Children =
                {
                    frame_picker,
                }
                };

                return sl;
            });

            var collection = new CollectionView()
            {
                SelectionMode = SelectionMode.None,
                ItemsLayout = attachment_gridItemsLayout,
                ItemTemplate = dt,
                FooterTemplate = new DataTemplate(() => new StackLayout
                {
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                })
            };

            collection.SetBinding(ItemsView.ItemsSourceProperty, new Binding { Source = this, Path = "PurchaseAttachments" });
            // Binding Footer to the inherited binding context gives FooterTemplate a value to
            // render, adding a 50-high spacer after the last row.
            collection.SetBinding(StructuredItemsView.FooterProperty, ".");

            slAttachmentView.Children.Add(collection);
        }

        /// <summary>
        /// Builds the tag block: a Tags heading with a round plus button that raises
        /// AddTagTapGestureRecognizer_Tapped, above a wrapping FlexLayout with one chip per entry
        /// in viewModel.DataTagList. The chips are given that collection instance rather than a
        /// binding, so replacing DataTagList on the view model would leave the strip showing the
        /// old list. The block is shown only while the view model's IsVisibleTag is true.
        /// </summary>
        StackLayout InitializeTagLayout(bool isPurchaseVoucher = false)
        {
            var lbl = new Label() { Text = "Tags", FontSize = 16 };

            lbl.Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"];
            lbl.VerticalTextAlignment = TextAlignment.Center;

            var img_add_tag = new Image()
            {
                Source = "plus.png",
                WidthRequest = 25
            };

            var aFrame = new Frame()
            {
                Content = new StackLayout { Children = { img_add_tag }, Orientation = StackOrientation.Horizontal },
                Padding = new Thickness(8, 3, 8, 3),
                CornerRadius = 30,
                BackgroundColor = (Color)Application.Current.Resources["Primary"]
            };

            // No command is set; taps are handled through the Tapped event below.
            var tapgesture = new TapGestureRecognizer() { Command = null };
            tapgesture.Tapped += AddTagTapGestureRecognizer_Tapped;
            aFrame.GestureRecognizers.Add(tapgesture);

            var item_layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lbl,
                    aFrame
                }
            };

            var flTag = new FlexLayout()
            {
                Wrap = Xamarin.Forms.FlexWrap.Wrap,
                JustifyContent = Xamarin.Forms.FlexJustify.Start,
                AlignItems = Xamarin.Forms.FlexAlignItems.Start
            };

            DataTemplate dtFlexAccesaries = new DataTemplate(() =>
            {
                var label = new Label();
                label.Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"];
                label.TextColor = Xamarin.Forms.Color.White;
                label.VerticalTextAlignment = TextAlignment.Center;
                // Each chip's BindingContext is one tag, and its name field is the chip text.
                label.SetBinding(Label.TextProperty, "name");

                var remove_img = new Image()
                {
                    Source = "uncheck.png",
                    WidthRequest = 32,
                    Margin = new Thickness(0, -5, 0, 0)
                };

                remove_img.Effects.Add(new TintImageEffect() { TintColor = Color.White });

                var img_gest = new TapGestureRecognizer() { Command = null };
                // The command is read from the page itself because each item's own
                // BindingContext is the tag itself, and the inherited BindingContext is the
                // view model, which does not hold this command.
                img_gest.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = this, Path = "RemoveTagTappedCommand" });
                // The tag itself is the command parameter, so OnRemoveTagTappedCommand receives
                // the tag whose chip was tapped.
                img_gest.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                remove_img.GestureRecognizers.Add(img_gest);

                return new Frame()
                {
                    Content = new StackLayout
                    {
                        Children = {
                            label,
                            remove_img
                        },
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                    },
                    Padding = new Thickness(8, 8, 0, 5),
                    Margin = new Thickness(0, 7, 7, 0),
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    BackgroundColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 20
                };
            });

            BindableLayout.SetItemTemplate(flTag, dtFlexAccesaries);
            BindableLayout.SetItemsSource(flTag, viewModel.DataTagList);

            var content_layout = new StackLayout()
            {
                Spacing = 0,
                Padding = 0
            };

            content_layout.Children.Add(item_layout);
            content_layout.Children.Add(flTag);
            content_layout.SetBinding(IsVisibleProperty, new Binding { Source = viewModel, Path = "IsVisibleTag" });

            return content_layout;
        }

        /// <summary>
        /// Moves every secondary toolbar item into one SecondaryToolbarMenu added as a primary
        /// item. A HideableToolbarItem is made visible and kept, and any other item is replaced by
        /// a new, empty HideableToolbarItem, so the count is kept but that item's own text and
        /// command are not. For example, three secondary items with one plain ToolbarItem among
        /// them give a menu of three entries, one of them blank.
        /// </summary>
        void InitializePrimaryToolbarItemForIOS()
        {
            // ToList takes a snapshot, so removing the originals from ToolbarItems below does not
            // alter the sequence being walked.
            var ioson = base.ToolbarItems.Where((ToolbarItem i) => i.Order == ToolbarItemOrder.Secondary).ToList();

            var secondaryitems = ioson.Select((ToolbarItem t) =>
           {
               var hideableToolbarItem = t as HideableToolbarItem;

               if (hideableToolbarItem == null)
               {
                   return new HideableToolbarItem();
               }

               hideableToolbarItem.IsVisible = true;

               return hideableToolbarItem;
           }).ToList();

            ioson.ForEach((ToolbarItem t) =>
            {
                base.ToolbarItems.Remove(t);
            });

            moreToolbarItem = new SecondaryToolbarMenu()
            {
                SecondaryItems = secondaryitems
            };

            base.ToolbarItems.Add(moreToolbarItem);
        }

        /// <summary>
        /// Types r and o show the badge in the colour from SaleManager.GetColorByType and use the
        /// return and order ids. Type p hides the badge and picks the proforma id when the voucher
        /// has is_remainingstock, otherwise the purchase id. Any other type, null included, changes
        /// nothing, so the previous badge and VoucherType remain.
        /// </summary>
        void ChangeColorAndVoucherType(string type)
        {
            if (type == "r")
            {
                bvVtypeColor.IsVisible = fVtype.IsVisible = true;
                bvVtypeColor.Color = fVtype.BackgroundColor = SaleManager.GetColorByType(type);
                VoucherType = AppResources.PurReturnInvoiceId;
            }
            else if (type == "o")
            {
                bvVtypeColor.IsVisible = fVtype.IsVisible = true;
                bvVtypeColor.Color = fVtype.BackgroundColor = SaleManager.GetColorByType(type);
                VoucherType = AppResources.PurOrderInvoiceId;
            }
            else if (type == "p")
            {
                bvVtypeColor.IsVisible = fVtype.IsVisible = false;

                if (PurchaseVoucher != null && PurchaseVoucher.is_remainingstock)
                {
                    VoucherType = AppResources.ProformaPurInvoiceId;
                }
                else
                {
                    VoucherType = AppResources.PurchaseInvoiceId;
                }
            }
        }

        void AssignVoucherObj(PurchaseVoucher obj)
        {
            // The voucher is set first because its setter updates VoucherType, which AssignTitle
            // reads.
            PurchaseVoucher = obj;
            AssignTitle();
        }

        void AssignTitle()
        {
            if (PurchaseVoucher == null)
            {
                return;
            }

            Title = (PurchaseVoucher.@lock ? Variables.LockIcon : "");

            if (Variables.isPhone)
            {
                Title += PurchaseVoucher.voucher_ref_id;
            }
            else
            {
                Title += VoucherType + " : " + PurchaseVoucher.voucher_ref_id;
            }
        }
    }
}
