/*
 * Builds a read-only system options screen in code and pushes it as a new page.
 * InitializeSystemOptionView stacks five white sections (inventory, sale, purchase, landed cost,
 * decimal places), each made from a header row plus rows from two builders. Image rows show an
 * image converted from a property of the shared Options.options object. Text rows show either a
 * fixed string or a bound Options.options value. The decimal place rows instead bind to properties
 * of this SettingsPage through the new page's BindingContext. DefaultSetting_Tapped updates a
 * selection flag and two icon colours.
 */
using RalriVio.Converters;
using RalriVio.Globals;
using RalriVio.Resources;
using System;
using System.Linq;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class SettingsPage : ContentPage
    {
        private async void InitializeSystemOptionView()
        {
            // Looks up the entry whose id equals the stored SBOIS option; FirstOrDefault gives
            // null when nothing matches, and the sale section then turns that null into an empty
            // string through SBOIS?.name ?? "".
            var SBOIS = Model.variables._stock_balance_option_in_sales.FirstOrDefault(d => d.id == Options.options.SBOIS);

            /* Stock Option //Inventory */
            var inventory_options = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    GenerateOptionHeader(AppResources.Inventory),
                    GenerateOptionImageView(AppResources.EnableBarcode, nameof(Options.options.MsBsm)),
                    GenerateOptionImageView(AppResources.SendSms, nameof(Options.options.MsSms)),
                    GenerateOptionImageView(AppResources.ShowStockBalance, nameof(Options.options.MsSsb)),
                    GenerateOptionImageView(AppResources.SettingSalePersonSignature, nameof(Options.options.MsSps)),
                    GenerateOptionImageView(AppResources.SettingCustomerSignature, nameof(Options.options.MsCs)),
                    GenerateOptionImageView(AppResources.OptionItemSearchContain, nameof(Options.options.ISMCM)),
                    GenerateOptionImageView(AppResources.OptionCustomizeDiscount,nameof(Options.options.ATIMD)),
                    GenerateOptionImageView(AppResources.OptionTransferOutOfStock,nameof(Options.options.ATTOS)),
                    GenerateOptionTextView("Server hosting model",nameof(Options.options.ValnotecHM)),
                    GenerateOptionTextView(AppResources.ShortCode, null, Variables.CounterId),
                    GenerateOptionTextView(AppResources.CustomerSortBy,nameof(Options.options.ClsOt)),
                    GenerateOptionTextView(AppResources.Tax + " %",nameof(Options.options.TaxPs),null,"{0} %"),
                    GenerateOptionTextView("Reporting currency",nameof(Options.options.RCURR),null,null,true),
                }
            };

            /* Sale Option */
            var sale_options = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    GenerateOptionHeader(AppResources.Sale),
                    GenerateOptionImageView(AppResources.ShowItemImage, nameof(Options.options.SiiMa)),
                    GenerateOptionImageView(AppResources.OptionManualFoc,nameof(Options.options.ATSFM)),
                    GenerateOptionImageView(AppResources.OptionSaleOutOfStock,nameof(Options.options.ATSOS)),
                    GenerateOptionImageView(AppResources.OptionProformaSaleOutOfStock,nameof(Options.options.ATPOS)),
                    GenerateOptionImageView(AppResources.SalePriceTaxInclusive,nameof(Options.options.SPTIN)),
                    GenerateOptionImageView(AppResources.ShowQtyInputDialogInSale, nameof(Options.options.SQEFM)),
                    GenerateOptionImageView(AppResources.UsePackageQtyInSale,nameof(Options.options.UPQSV)),
                    GenerateOptionImageView(AppResources.ShowRemarkInSaleDetail, nameof(Options.options.SRCSD)),
                    GenerateOptionTextView("Stock balance calculation in sales",null,SBOIS?.name??"",null,true),
                }
            };

            /* Purchase Option */
            var purchase_options = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    GenerateOptionHeader(AppResources.Purchase),
                    GenerateOptionImageView(AppResources.UsePackageQtyInPurchase,nameof(Options.options.UPQPV)),
                    GenerateOptionImageView(AppResources.UseDiscountPlusInPurchase, nameof(Options.options.UDPPV)),
                    GenerateOptionImageView(AppResources.UseCustomizeDiscountInPurchase, nameof(Options.options.UCDIP)),
                    GenerateOptionImageView(AppResources.RemainingStockAtPurchase,nameof(Options.options.DRSAP)),
                    GenerateOptionImageView(AppResources.ShowRemarkInPurchaseDetail, nameof(Options.options.SRCPD), true),
                }
            };

            /* Pucahse Landed Cost  */
            var landed_cost_options = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    GenerateOptionHeader(AppResources.LandedCost),
                    GenerateOptionImageView("Show last purchase landed cost",nameof(Options.options.SLPLC)),
                    GenerateOptionImageView(AppResources.BankCharges,nameof(Options.options.LCBAK)),
                    GenerateOptionImageView(AppResources.DutyCost , nameof(Options.options.LCCDY)),
                    GenerateOptionImageView(AppResources.Clearing,nameof(Options.options.LCCLE)),
                    GenerateOptionImageView(AppResources.CommercialTax, nameof(Options.options.LCCOT)),
                    GenerateOptionImageView(AppResources.FreightCost1 , nameof(Options.options.LCFR1)),
                    GenerateOptionImageView(AppResources.FreightCost2,nameof(Options.options.LCFR2)),
                    GenerateOptionImageView(AppResources.IncomeTax,nameof(Options.options.LCINT)),
                    GenerateOptionImageView(AppResources.Labour , nameof(Options.options.LCLAB)),
                    GenerateOptionImageView(AppResources.License,nameof(Options.options.LCLIC)),
                    GenerateOptionImageView(AppResources.LCLoading,nameof(Options.options.LCLOA)),
                    GenerateOptionImageView(AppResources.AdditionalCost,nameof(Options.options.LCOTC),true),
                }
            };

            /* Price Decimal Place */
            var disDecPlaceView = new Label { Style = (Style)Resources["lblTextStyle"] , HorizontalOptions = LayoutOptions.EndAndExpand ,Margin = new Thickness(0,0,13,0) };
            // This binding has no explicit source, so it resolves against the inherited
            // BindingContext, which the pushed page sets to this SettingsPage. The label therefore
            // reads the page's DisDecPlace property, not a member of Options.options.
            disDecPlaceView.SetBinding(Label.TextProperty, nameof(DisDecPlace));

            // Same pattern as the discount label for quantity, sale price and tax. Each label is
            // right-aligned with a 13 unit right margin so its value lines up at the row's end.
            var qtyDecPlaceView = new Label { Style = (Style)Resources["lblTextStyle"] , HorizontalOptions = LayoutOptions.EndAndExpand,Margin = new Thickness(0,0,13,0) };
            qtyDecPlaceView.SetBinding(Label.TextProperty, nameof(QtyDecPlace));

            var spDecPlaceView = new Label { Style = (Style)Resources["lblTextStyle"] , HorizontalOptions = LayoutOptions.EndAndExpand ,Margin = new Thickness(0,0,13,0) };
            spDecPlaceView.SetBinding(Label.TextProperty, nameof(SpDecPlace));

            var taxDecPlaceView = new Label { Style = (Style)Resources["lblTextStyle"], HorizontalOptions = LayoutOptions.EndAndExpand,Margin = new Thickness(0,0,13,0) };
            taxDecPlaceView.SetBinding(Label.TextProperty, nameof(TaxDecPlace));

            // Built by hand rather than with GenerateOptionTextView, because that builder always
            // binds to Options.options while these values come from the page. Dividers sit only
            // between rows, so the last row has none beneath it.
            var decimal_place_options = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new StackLayout { Style = (Style)Resources["slSystemOptView"], Children = {
                            new Label { Style = (Style)Resources["lblTextStyle"] , Text = AppResources.DiscountDecimalPlace},
                            disDecPlaceView,
                        },
                        HeightRequest = 35,
                    },

                    new BoxView {Style = (Style)Resources["line"] } ,
                    new StackLayout { Style = (Style)Resources["slSystemOptView"],Children = { 
                            new Label { Style = (Style)Resources["lblTextStyle"] , Text = AppResources.QuantityDecimalPlace},
                            qtyDecPlaceView, }, 
                        HeightRequest = 35
                    },

                    new BoxView {Style = (Style)Resources["line"] } ,
                    new StackLayout { Style = (Style)Resources["slSystemOptView"],Children = {
                            new Label { Style = (Style)Resources["lblTextStyle"] , Text = AppResources.SalePriceDecimalPlace },
                            spDecPlaceView,}, 
                        HeightRequest = 35 ,
                    },

                    new BoxView {Style = (Style)Resources["line"] } ,
                    new StackLayout { Style = (Style)Resources["slSystemOptView"],Children = {
                            new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.TaxDecimalPlace},
                            taxDecPlaceView, }, 
                        HeightRequest = 35 ,
                    },
                }
            };

            // A fresh ContentPage and view tree are created on every call. Resources["..."]
            // lookups throughout use this SettingsPage's dictionary, so each named style must
            // exist there or the indexer throws. The five sections are separated by 30 units of
            // grey background.
            var page = new ContentPage
            {
                Title = AppResources.SystemOptions,
                BindingContext = this,
                Content = new ScrollView
                {
                    Content = new StackLayout()
                    {
                        Padding=0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("#F5F5F5"),
                        Spacing = 30,
                        Children =
                        {
                            inventory_options,
                            sale_options,
                            purchase_options,
                            landed_cost_options,
                            decimal_place_options,
                        }
                    }
                }
            };


            // Disappearing also fires when another page is pushed over this one, not only on back
            // navigation, so the flag is cleared in both cases.
            page.Disappearing += (sd, er) =>
            {
                Variables.IsTappedPage = false;
            };

            // The await hands control back to the caller of this async void method; any exception
            // from the push surfaces on the synchronization context rather than to that caller.
            await Navigation.PushAsync(page);
        }


        /// <summary>
        /// Section title: a bold black label above a black LinkLine rule, with 15 units of left
        /// padding. Both styles come from Application.Current.Resources, unlike the row builders,
        /// which read the page's own dictionary.
        /// </summary>
        private StackLayout GenerateOptionHeader(string title)
        {
            return new StackLayout
            {
                Spacing = 10,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(15, 10, 10, 0),
                Children =
                {
                    new Label{ Text = title, Style= (Style)Application.Current.Resources["BoldTextStyle"], TextColor = Color.Black},
                    new BoxView{ Style = (Style)Application.Current.Resources["LinkLine"] , Color = Color.Black}
                }
            };
        }

        /// <summary>
        /// One toggle-style row: title on the left, image on the right. binding_value is a property
        /// name of Options.options, passed through nameof, so renaming the property keeps the path
        /// in step. Passing islast true hides the divider under the row; the purchase and landed
        /// cost sections do this for their last image row, while inventory and sale do it on a text
        /// row.
        /// </summary>
        private StackLayout GenerateOptionImageView(string title_value, string binding_value,bool islast=false)
        {
            // The divider stays in the layout but is hidden, so every row has the same child
            // structure whether or not it is last.
            var line = new BoxView { Style = (Style)Resources["line"],IsVisible = !islast };
            var titleView = new Label { Style = (Style)Resources["lblTextStyle"], Text = title_value };
            var img = new Image { Style = (Style)Resources["image"] };
            // The explicit source ties the image to Options.options regardless of BindingContext.
            // ImageConverter turns the bound option value into the image source.
            img.SetBinding(Image.SourceProperty, new Binding(binding_value, source: Options.options, converter: new ImageConverter()));

            return new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = {
                    new StackLayout
                    {
                        Style = (Style) Resources["slSystemOptView"],
                        Children = { titleView,img }
                    },
                    line
                }
            };
        }

        /// <summary>
        /// One label row. A non-blank value is shown as literal text and set only once, so later
        /// changes to its origin (for example, Variables.CounterId for the short code row) are not
        /// reflected. Otherwise the label binds to binding_value on Options.options with an
        /// optional format.
        /// </summary>
        private StackLayout GenerateOptionTextView(string title_value, string binding_value, string value = null, string format = null,bool islast=false)
        {
            var line = new BoxView { Style = (Style)Resources["line"] , IsVisible = !islast };
            var titleView = new Label { Style = (Style)Resources["lblTextStyle"], Text = title_value };

            var textView = new Label
            {
                Style = (Style)Resources["lblTextStyle"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 7, 0),
                Text = value,
            };
            // A row that passes value "" (for example, when no stock balance option matches SBOIS)
            // falls through to a binding on binding_value. The stock balance row passes null
            // there, so it does not bind and its label stays empty.
            if (string.IsNullOrWhiteSpace(value) && binding_value != null)
            {
                // A blank format falls back to "{0}". For the tax row the format "{0} %" turns a
                // TaxPs of 5 into "5 %".
                textView.SetBinding(Label.TextProperty, new Binding(binding_value, source: Options.options, stringFormat: string.IsNullOrWhiteSpace(format) ? "{0}" : format));
            }

            return new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = {
                    new StackLayout
                    {
                        // Text rows fix their height at 35, matching the decimal place rows. Image
                        // rows set no height, so theirs comes from the style and the image.
                        Style = (Style) Resources["slSystemOptView"],
                        Children = { titleView,textView },
                        HeightRequest = 35
                    },
                    line
                }
            };
        }

        /// <summary>
        /// Clears IsSelectedAppSetting and swaps the two icon colours, giving the default setting
        /// icon the Primary colour and the app setting icon black. The Primary key must exist in
        /// the application resources, or the lookup throws before either colour is set.
        /// </summary>
        private void DefaultSetting_Tapped(object sender, EventArgs e)
        {
            IsSelectedAppSetting = false;
            Default_Setting_ImgColor = (Color)Application.Current.Resources["Primary"];
            App_Setting_ImgColor = Color.Black;
        }

    }
}
