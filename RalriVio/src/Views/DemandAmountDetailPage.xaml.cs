/*
 * Shows the items of one demand amount with their barcode, quantity and discount, loaded when
 * Shell navigation sets the DemandId query property. Setting DemandId queues GetDemandAmount on
 * the main thread, which fetches the header record and then its items into DemandAmountItemList.
 * The constructor builds the list header and the item row template in code. Column and row
 * definitions kept as fields are placed in those grids, so OnSizeAllocated can switch every row
 * between a phone and a tablet layout by resizing them. Two opposite visibility flags pick which
 * labels appear in each layout.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Helpers;
using System.Threading.Tasks;
using System.Net.Http;
using RalriVio.Controls;
using RalriVio.Resources;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("DemandId", "DemandId")]
    public partial class DemandAmountDetailPage : ContentPage
    {
        private string demandId;
        private DemandAmount demandAmount;
        /// <summary>
        /// Created once in the constructor; GetDemandAmount only clears and refills it, so the same
        /// instance stays in place.
        /// </summary>
        public ObservableRangeCollection<DemandAmountItem> DemandAmountItemList { get; set; }

        private string discountFormat;
        /// <summary>
        /// True only when the last successful load left at least one item in DemandAmountItemList.
        /// </summary>
        private bool isVisibleList;

        private bool isVisibleTabletLabel;
        /// <summary>
        /// Shows the header's item-unit and barcode labels and each row's code label in the barcode
        /// column; OnSizeAllocated always sets it opposite to IsVisibleMobileLabel.
        /// </summary>
        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }

        private bool isVisibleMobileLabel;
        /// <summary>
        /// Shows the header's item label and each row's code label on the second line under the
        /// name.
        /// </summary>
        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }



        public string DemandId
        {
            get => demandId; set
            {
                demandId = value;
                // The load is queued rather than awaited, so the setter returns at once. Setting
                // the id again starts another load, which clears and refills the list.
                Device.BeginInvokeOnMainThread(async () => await GetDemandAmount());
                OnPropertyChanged();
            }
        }


        public DemandAmount DemandAmount
        {
            get => demandAmount;

            set
            {
                demandAmount = value;
                OnPropertyChanged();
            }
        }

        public string DiscountFormat
        {
            get => discountFormat;
            set
            {
                discountFormat = value;
                OnPropertyChanged("DiscountFormat");
            }
        }

        public bool IsVisibleList
        {
            get => isVisibleList;
            set
            {
                isVisibleList = value;
                OnPropertyChanged("IsVisibleList");
            }
        }

        /// <summary>
        /// cold sits in the header grid and in every row grid, so one Width change resizes the
        /// barcode column everywhere. multi_cold and itemunit_cold belong to the header only, and
        /// rowd is the second row of each item grid.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        ColumnDefinition itemunit_cold = new ColumnDefinition();
        /// <summary>
        /// These starting heights are replaced by OnSizeAllocated.
        /// </summary>
        RowDefinition rowd = new RowDefinition { Height = 35 };
        RowDefinition unit_rowd = new RowDefinition { Height = 35 };

        /// <summary>
        /// InitializeComponent must run first, because InitializeItemDiscountView uses
        /// binableLayout and headerLayout from the XAML. The header labels bind without a source,
        /// so they depend on BindingContext being this page.
        /// </summary>
        public DemandAmountDetailPage()
        {
            InitializeComponent();
            InitializeItemDiscountView();

            DemandAmountItemList = new ObservableRangeCollection<DemandAmountItem>();
            DiscountFormat = Options.options.DcDecFormat + " %";

            this.BindingContext = this;
        }

        /// <summary>
        /// Runs on every size change and switches the layout after a 50 ms delay. On a phone the
        /// header columns are 0, 2*, 0, 70 and 1*, and the row columns are 2*, 0, 70 and 1*. On a
        /// tablet the header is 2*, 0, 1*, 70 and 1*, and the row is 2*, 1*, 70 and 1*. In both
        /// cases header and row columns line up.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            await Task.Delay(50);

            if (Variables.isPhone)
            {
                cold.Width = 0;
                // Auto height lets the second row hold the item code under the name. On a tablet
                // this row is collapsed to 0.
                rowd.Height = unit_rowd.Height = GridLength.Auto;
                itemunit_cold.Width = 0;
                multi_cold.Width = new GridLength(2, GridUnitType.Star);
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                cold.Width = new GridLength(1, GridUnitType.Star);
                itemunit_cold.Width = new GridLength(2, GridUnitType.Star);
                rowd.Height = unit_rowd.Height = 0;
                multi_cold.Width = 0;

                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }


        /// <summary>
        /// Loads the header record for DemandId and then its items. The loading dialog is hidden on
        /// every exit path, including errors.
        /// </summary>
        private async Task GetDemandAmount()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                // Guid.Parse throws if DemandId is not a GUID. The catch below reports that as an
                // error dialog.
                DemandAmount = await ObjectDataManager.GetDemandAmount(Guid.Parse(DemandId));

                // With no record, the list and IsVisibleList keep whatever an earlier load left.
                if (demandAmount == null)
                {
                    await AlertDialog.HideLoading();
                    return;
                }

                // The list is cleared before the item fetch. If that fetch throws, the list stays
                // empty while IsVisibleList keeps its previous value.
                DemandAmountItemList.Clear();
                List<DemandAmountItem> itemList = await DataAccess.DemandAmountItem.GetWithChildrenAsync(demandAmount.demandid);

                // Items whose linked item is null are dropped, and the rest are sorted by
                // itemname. They are added in a single ReplaceRange call.
                if (itemList != null)
                    DemandAmountItemList.ReplaceRange(
                        itemList.FindAll(pi => pi.item != null).OrderBy(d => d.itemname)
                    );

                IsVisibleList = DemandAmountItemList.Count > 0;

                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Builds the bold header row inside a frame and the per-item row template. It attaches
        /// them to headerLayout and binableLayout.
        /// </summary>
        private void InitializeItemDiscountView()
        {
            Label itemLabel = new Label
            {
                Text = AppResources.Item,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            itemLabel.SetBinding(IsVisibleProperty, "IsVisibleMobileLabel");


            Label itemUnitLabel = new Label
            {
                Text = AppResources.ItemNameUnit,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            itemUnitLabel.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");


            Label itemCodeLabel = new Label
            {
                Text = AppResources.Barcode,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            itemCodeLabel.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");




            Label qty = new Label
            {
                Text = AppResources.Qty,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            Label discount = new Label
            {
                Text = AppResources.Discount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };


            // Column 0 holds the item-unit label on a tablet and column 1 the item label on a
            // phone, with the barcode in column 2. The last two fixed columns, 70 and 1*, match
            // the row grid's quantity and discount columns.
            Grid titleItem = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    itemunit_cold,
                    multi_cold,
                    cold,
                    new ColumnDefinition { Width = 70 },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },

                Children =
                    {
                        { itemUnitLabel, 0, 0 },
                        { itemLabel, 1, 0 },
                        { itemCodeLabel, 2, 0 },

                        { qty, 3, 0 },
                        { discount, 4, 0 },

                    }
            };



            Frame hframe = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children =
                    {
                        titleItem
                    }
                }
            };


            // The factory runs once per displayed item. Inside it, plain paths such as itemname
            // resolve against that DemandAmountItem.
            DataTemplate demandTemplate = new DataTemplate(() =>
            {
                var itemName = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };

                itemName.SetBinding(Label.TextProperty, "itemname");


                var itemCode = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };

                itemCode.SetBinding(Label.TextProperty, "item.item_code");
                // An explicit source is needed because the row's BindingContext is the item, not
                // the page that holds the visibility flags.
                itemCode.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));


                // This is the phone copy of the code. It sits in row 1 under the name, in the row
                // that OnSizeAllocated sizes.
                var itemCode2 = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };

                itemCode2.SetBinding(Label.TextProperty, "item.item_code");
                itemCode2.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));


                var qtyLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End
                };

                // The quantity and discount formats come from the global options when each row is
                // created.
                qtyLabel.SetBinding(Label.TextProperty, new Binding("qty", stringFormat: Options.options.QtDecFormat));


                var discountLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                };

                discountLabel.SetBinding(Label.TextProperty, new Binding("discount", stringFormat: Options.options.SpDecFormat));


                // Column 1 is the shared cold definition, and row 1 is the shared rowd definition.
                // Each row therefore follows the phone or tablet sizes set in OnSizeAllocated.
                Grid itemGrid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                    Padding = new Thickness(10, 5, 10, 5),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        rowd
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        cold,
                        new ColumnDefinition { Width = 70 },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },

                    Children =
                    {
                        { itemName, 0, 0 },
                        { itemCode2, 0, 1 },
                        { itemCode, 1, 0 },
                        { qtyLabel, 2, 0 },
                        { discountLabel, 3, 0 },

                    }
                };




                // The separator is added under each row's grid, so every item ends with a line.
                BoxView separator = new BoxView
                {
                    Style = (Style)Application.Current.Resources["SeparatorLine"]
                };

                var item = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        itemGrid,
                        separator,
                    }
                };

                return item;
            });

            // Each item in the layout's source is rendered with demandTemplate. The header frame
            // is added once, above the list, in headerLayout.
            BindableLayout.SetItemTemplate(binableLayout, demandTemplate);
            headerLayout.Children.Add(hframe);
        }




    }
}
