/*
 * Builds the page's landed-cost section in code. It has a collapsible header card with six
 * shipment fields bound to the page's PurchaseVoucher, a horizontally scrolling table of detail
 * lines, and a total label beneath. InitializeLandedCostLayout creates every view and keeps the
 * field grid and the collection view in page fields. It then places the three blocks into rows 0,
 * 1 and 2 of slLandedCost. The shipment fields bind with the page itself as source, the table
 * takes its items from PurchaseVoucherDetailList, and each table row binds to one detail item. The
 * heading grid and the row grid share one seventeen-column layout, so each heading sits above its
 * values.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Resources;
using Model;
using System;
using System.Linq;
using System.Text.Json;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Creates and wires the whole landed-cost block. It writes gridLandedCost and
        /// lc_CollectionView and only adds into slLandedCost, so slLandedCost must already exist
        /// when this runs or the final Children.Add calls throw. Every style lookup uses the
        /// application resource dictionary indexer, which throws if a key such as "TextStyle",
        /// "FrameBoldTextStyle", "HFrame", "HfColor" or "SeparatorLine" is missing.
        /// </summary>
        void InitializeLandedCostLayout()
        {
            #region Headings
            // Each shipment field below follows the same pattern: a styled caption label, an input
            // bound to one PurchaseVoucher property, and a zero-spacing StackLayout that stacks
            // caption over input for one grid cell.
            Label dnolbl = new Label { Text = "License No." };
            dnolbl.Style = (Style)Application.Current.Resources["TextStyle"];
            ValidationEntry dnotxt = new ValidationEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // The binding path goes through the page's PurchaseVoucher property, with the page as
            // explicit source, so the entry does not depend on any inherited BindingContext.
            dnotxt.SetBinding(ValidationEntry.TextProperty, new Binding("PurchaseVoucher.dno", source: this));
            // The rule ignores its argument and measures the voucher property itself, so it sees
            // the value the binding has pushed into PurchaseVoucher; anything longer than 50
            // characters shows the WarningMax_50 message.
            dnotxt.Rules.Add(new ValidationRule { Rule = t => PurchaseVoucher.dno.Length <= 50, ErrMsg = AppResources.WarningMax_50 });
            StackLayout sl_dno = new StackLayout() { Spacing = 0, Children = { dnolbl, dnotxt } };

            Label dratelbl = new Label { Text = "Rate" };
            dratelbl.Style = (Style)Application.Current.Resources["TextStyle"];
            // The rate is formatted with the decimal format of the default currency, not the
            // voucher's currency, and is right-aligned like the numeric table columns.
            NumericEntry dratetxt = new NumericEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FormatString = Functions.GetDecFormat(Variables.DefaultCurrencyId),
                HorizontalTextAlignment = TextAlignment.End,
            };
            // NumberValueProperty is bound rather than Text, so the entry exchanges a number with
            // drate and only the display uses FormatString.
            dratetxt.SetBinding(NumericEntry.NumberValueProperty, new Binding("PurchaseVoucher.drate", source: this));
            StackLayout sl_drate = new StackLayout() { Spacing = 0, Children = { dratelbl, dratetxt } };

            Label containerlbl = new Label { Text = "Container No." };
            containerlbl.Style = (Style)Application.Current.Resources["TextStyle"];
            ValidationEntry containertxt = new ValidationEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            containertxt.SetBinding(ValidationEntry.TextProperty, new Binding("PurchaseVoucher.container", source: this));
            // Same 50-character limit as the license number, checked against the voucher's
            // container value.
            containertxt.Rules.Add(new ValidationRule { Rule = t => PurchaseVoucher.container.Length <= 50, ErrMsg = AppResources.WarningMax_50 });
            StackLayout sl_container = new StackLayout() { Spacing = 0, Children = { containerlbl, containertxt } };

            Label voyageno = new Label { Text = "Voyage No." };
            voyageno.Style = (Style)Application.Current.Resources["TextStyle"];
            ValidationEntry voyagenotxt = new ValidationEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            voyagenotxt.SetBinding(ValidationEntry.TextProperty, new Binding("PurchaseVoucher.voyage", source: this));
            // Same 50-character limit, checked against the voucher's voyage value.
            voyagenotxt.Rules.Add(new ValidationRule { Rule = t => PurchaseVoucher.voyage.Length <= 50, ErrMsg = AppResources.WarningMax_50 });
            StackLayout sl_voyage = new StackLayout() { Spacing = 0, Children = { voyageno, voyagenotxt } };

            Label vesselno = new Label { Text = "Vassel No." };
            vesselno.Style = (Style)Application.Current.Resources["TextStyle"];
            ValidationEntry vesselnotxt = new ValidationEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            vesselnotxt.SetBinding(ValidationEntry.TextProperty, new Binding("PurchaseVoucher.vessel", source: this));
            // Same 50-character limit, checked against the voucher's vessel value.
            vesselnotxt.Rules.Add(new ValidationRule { Rule = t => PurchaseVoucher.vessel.Length <= 50, ErrMsg = AppResources.WarningMax_50 });
            StackLayout sl_vessel = new StackLayout() { Spacing = 0, Children = { vesselno, vesselnotxt } };

            Label blno = new Label { Text = "BL No." };
            blno.Style = (Style)Application.Current.Resources["TextStyle"];
            ValidationEntry blnotxt = new ValidationEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            blnotxt.SetBinding(ValidationEntry.TextProperty, new Binding("PurchaseVoucher.blno", source: this));
            // Same 50-character limit, checked against the voucher's blno value.
            blnotxt.Rules.Add(new ValidationRule { Rule = t => PurchaseVoucher.blno.Length <= 50, ErrMsg = AppResources.WarningMax_50 });
            StackLayout sl_blno = new StackLayout() { Spacing = 0, Children = { blno, blnotxt } };

            Label landedCostNo = new Label { Text = AppResources.LandedCost };
            landedCostNo.Style = (Style)Application.Current.Resources["TextStyle"];
            // The grid is kept in a page field so other page code can reach the shipment fields.
            // The expander later shows or hides it as a whole.
            gridLandedCost = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 7,
                Padding = new Thickness(0, 7, 0, 0),
            };

            // Two equal star columns and three auto rows give a 2 x 3 layout: license/rate,
            // container/voyage, vessel/BL, filled row by row below.
            gridLandedCost.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridLandedCost.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridLandedCost.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLandedCost.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLandedCost.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Children.Add(view, column, row) takes the column first, so (1, 0) puts the rate to
            // the right of the license number on the first row.
            gridLandedCost.Children.Add(sl_dno, 0, 0);
            gridLandedCost.Children.Add(sl_drate, 1, 0);
            gridLandedCost.Children.Add(sl_container, 0, 1);
            gridLandedCost.Children.Add(sl_voyage, 1, 1);
            gridLandedCost.Children.Add(sl_vessel, 0, 2);
            gridLandedCost.Children.Add(sl_blno, 1, 2);

            // The expander is created before the arrow image because the arrow's triggers bind to
            // the expander's IsExpanded and need the instance as their binding source.
            Expander expander = new Expander();
            Image arrow = new Image
            {
                Source = "arrow_down.png",
                WidthRequest = 10,
                HeightRequest = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Triggers =
                {
                    new DataTrigger(typeof(Image))
                    {
                        // When IsExpanded becomes true the source switches to the up arrow. The
                        // second trigger sets the down arrow again for false, so the icon follows
                        // every toggle in both directions.
                        Binding = new Binding { Source = expander, Path = nameof(Expander.IsExpanded) },
                        Value = true,
                        Setters =
                        {
                            new Setter { Property = Image.SourceProperty, Value = "arrow_up.png" }
                        }
                    },
                    new DataTrigger(typeof(Image))
                    {
                        Binding = new Binding { Source = expander, Path = nameof(Expander.IsExpanded) },
                        Value = false,
                        Setters =
                        {
                            new Setter { Property = Image.SourceProperty, Value = "arrow_down.png" }
                        }
                    },
                }
            };

            // Both children sit in the single default cell. The caption keeps its default
            // alignment and the arrow, set to End, is drawn at the right edge of the same row.
            Grid _landedCost = new Grid
            {
                Children = { landedCostNo, arrow },
            };

            // The framed caption row becomes the expander header. Tapping it toggles the six-field
            // grid set as the expander content.
            Frame frame = new Frame
            {
                CornerRadius = 5,
                Padding = 10,
                Style = (Style)Application.Current.Resources["HFrame"],
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                Content = _landedCost
            };

            // Header and content are assigned after both are fully built; the arrow's triggers
            // were already bound to this same expander instance.
            expander.Header = frame;
            expander.Content = gridLandedCost;

            // This wrapper is what goes into row 0 of slLandedCost. It fills the available space
            // so the header card spans the full width.
            StackLayout containerHeading = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = { expander },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Heading labels for the table, one for each of the seventeen columns the row template
            // fills. The first is left-aligned like the item names and every other heading is
            // right-aligned like the numbers beneath it.
            Label itemnamehdr = new Label { Text = $"{AppResources.ItemName}/{AppResources.Unit}" };
            itemnamehdr.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            itemnamehdr.HorizontalTextAlignment = TextAlignment.Start;
            Label qtyhdr = new Label { Text = AppResources.Quantity };
            qtyhdr.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            qtyhdr.HorizontalTextAlignment = TextAlignment.End;
            // LC and TT are fixed text, while every other heading comes from AppResources.
            Label lc = new Label { Text = $"LC" };
            lc.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            lc.HorizontalTextAlignment = TextAlignment.End;
            Label tt = new Label { Text = $"TT" };
            tt.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            tt.HorizontalTextAlignment = TextAlignment.End;
            Label freightcost1 = new Label { Text = $"{AppResources.FreightCost1}" };
            freightcost1.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            freightcost1.HorizontalTextAlignment = TextAlignment.End;
            Label license = new Label { Text = $"{AppResources.License}" };
            license.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            license.HorizontalTextAlignment = TextAlignment.End;
            Label bankcharges = new Label { Text = $"{AppResources.BankCharges}" };
            bankcharges.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            bankcharges.HorizontalTextAlignment = TextAlignment.End;
            Label dutycost = new Label { Text = $"{AppResources.DutyCost}" };
            dutycost.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            dutycost.HorizontalTextAlignment = TextAlignment.End;
            Label clearingcost = new Label { Text = $"{AppResources.Clearing}" };
            clearingcost.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            clearingcost.HorizontalTextAlignment = TextAlignment.End;
            Label labourcost = new Label { Text = $"{AppResources.Labour}" };
            labourcost.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            labourcost.HorizontalTextAlignment = TextAlignment.End;
            Label loadingcost = new Label { Text = $"{AppResources.LCLoading}" };
            loadingcost.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            loadingcost.HorizontalTextAlignment = TextAlignment.End;
            Label freightcost2 = new Label { Text = $"{AppResources.FreightCost2}" };
            freightcost2.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            freightcost2.HorizontalTextAlignment = TextAlignment.End;
            Label commercialtax = new Label { Text = $"{AppResources.CommercialTax}" };
            commercialtax.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            commercialtax.HorizontalTextAlignment = TextAlignment.End;
            Label incometax = new Label { Text = $"{AppResources.IncomeTax}" };
            incometax.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            incometax.HorizontalTextAlignment = TextAlignment.End;
            Label additionalcost = new Label { Text = $"{AppResources.AdditionalCost}" };
            additionalcost.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            additionalcost.HorizontalTextAlignment = TextAlignment.End;
            Label totalCharges = new Label { Text = $"{AppResources.TotalCharges}" };
            totalCharges.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            totalCharges.HorizontalTextAlignment = TextAlignment.End;
            Label lc_totalamt = new Label { Text = $"{AppResources.LCTotalAmount}" };
            lc_totalamt.Style = (Style)Application.Current.Resources["FrameBoldTextStyle"];
            lc_totalamt.HorizontalTextAlignment = TextAlignment.End;

            // Heading grid. Its column definitions must stay identical to those of rowgrid in the
            // item template, or the headings drift away from their values.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 10,
                Padding = new Thickness(10, 10, 10, 5),
            };
            // A single auto row holds every heading.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The first column is 1.5 star and the other sixteen are 1 star, 17.5 star units in
            // all. The item-name column therefore gets 1.5/17.5, about 8.6 percent, of the width
            // left after spacing, and each numeric column about 5.7 percent.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Headings are placed left to right in columns 0 to 16. Any column added or reordered
            // here must get the same index in rowgrid.
            grid.Children.Add(itemnamehdr, 0, 0);
            grid.Children.Add(qtyhdr, 1, 0);
            grid.Children.Add(lc, 2, 0);
            grid.Children.Add(tt, 3, 0);
            grid.Children.Add(freightcost1, 4, 0);
            grid.Children.Add(license, 5, 0);
            grid.Children.Add(bankcharges, 6, 0);
            grid.Children.Add(dutycost, 7, 0);
            grid.Children.Add(clearingcost, 8, 0);
            grid.Children.Add(labourcost, 9, 0);
            grid.Children.Add(loadingcost, 10, 0);
            grid.Children.Add(freightcost2, 11, 0);
            grid.Children.Add(commercialtax, 12, 0);
            grid.Children.Add(incometax, 13, 0);
            grid.Children.Add(additionalcost, 14, 0);
            grid.Children.Add(totalCharges, 15, 0);
            grid.Children.Add(lc_totalamt, 16, 0);

            // The heading row gets the HFrame style but, unlike the expander header, no background
            // color override.
            var gridHeadingFrame = new Frame
            {
                Content = new StackLayout { Children = { grid } },
                Style = (Style)Application.Current.Resources["HFrame"],
            };
            #endregion

            #region CollectionView
            // The factory runs each time the collection view realizes a row, so every expression
            // inside, including the currency lookups, is evaluated then rather than once when this
            // method runs.
            var template = new DataTemplate(() =>
            {
                // Inside the template each binding path is relative to the row's BindingContext,
                // which the collection view sets to one element of PurchaseVoucherDetailList.
                Label itemnamelbl = new Label();
                itemnamelbl.Style = (Style)Application.Current.Resources["TextStyle"];
                itemnamelbl.HorizontalTextAlignment = TextAlignment.Start;
                // CharacterWrap lets a long item name break at any character, keeping it inside
                // its narrow 1.5-star column.
                itemnamelbl.LineBreakMode = LineBreakMode.CharacterWrap;
                itemnamelbl.SetBinding(Label.TextProperty, "itemname", BindingMode.Default);

                Label qtylbl = new Label();
                qtylbl.Style = (Style)Application.Current.Resources["TextStyle"];
                qtylbl.HorizontalTextAlignment = TextAlignment.End;
                // Quantity uses the quantity decimal format from Options, not a currency format.
                qtylbl.SetBinding(Label.TextProperty, "qty", BindingMode.Default, stringFormat: Options.options.QtDecFormat);

                Label LC = new Label();
                LC.Style = (Style)Application.Current.Resources["TextStyle"];
                LC.HorizontalTextAlignment = TextAlignment.End;
                // LC, TT and the first freight column use the voucher's own currency format, read
                // from PurchaseVoucher.currid when the row is built. The later cost columns use
                // the default currency.
                LC.SetBinding(Label.TextProperty, "lc", BindingMode.Default, stringFormat: Functions.GetDecFormat(PurchaseVoucher.currid));

                Label ttlbl = new Label();
                ttlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                ttlbl.HorizontalTextAlignment = TextAlignment.End;
                ttlbl.SetBinding(Label.TextProperty, "tt", BindingMode.Default, stringFormat: Functions.GetDecFormat(PurchaseVoucher.currid));

                Label freightcost1lbl = new Label();
                freightcost1lbl.Style = (Style)Application.Current.Resources["TextStyle"];
                freightcost1lbl.HorizontalTextAlignment = TextAlignment.End;
                freightcost1lbl.SetBinding(Label.TextProperty, "transport_cost1", BindingMode.Default, stringFormat: Functions.GetDecFormat(PurchaseVoucher.currid));

                Label licenselbl = new Label();
                licenselbl.Style = (Style)Application.Current.Resources["TextStyle"];
                licenselbl.HorizontalTextAlignment = TextAlignment.End;
                // From here on every amount column formats with the default currency's decimals,
                // matching the rate field in the header card.
                licenselbl.SetBinding(Label.TextProperty, "license", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label bankchargeslbl = new Label();
                bankchargeslbl.Style = (Style)Application.Current.Resources["TextStyle"];
                bankchargeslbl.HorizontalTextAlignment = TextAlignment.End;
                bankchargeslbl.SetBinding(Label.TextProperty, "bank", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label dutycostlbl = new Label();
                dutycostlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                dutycostlbl.HorizontalTextAlignment = TextAlignment.End;
                dutycostlbl.SetBinding(Label.TextProperty, "duty_cost", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label clearingcostlbl = new Label();
                clearingcostlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                clearingcostlbl.HorizontalTextAlignment = TextAlignment.End;
                clearingcostlbl.SetBinding(Label.TextProperty, "clearing", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label labourcostlbl = new Label();
                labourcostlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                labourcostlbl.HorizontalTextAlignment = TextAlignment.End;
                labourcostlbl.SetBinding(Label.TextProperty, "labour", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label loadingcostlbl = new Label();
                loadingcostlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                loadingcostlbl.HorizontalTextAlignment = TextAlignment.End;
                loadingcostlbl.SetBinding(Label.TextProperty, "loading", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label freightcost2lbl = new Label();
                freightcost2lbl.Style = (Style)Application.Current.Resources["TextStyle"];
                freightcost2lbl.HorizontalTextAlignment = TextAlignment.End;
                freightcost2lbl.SetBinding(Label.TextProperty, "transport_cost2", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label commercialtaxlbl = new Label();
                commercialtaxlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                commercialtaxlbl.HorizontalTextAlignment = TextAlignment.End;
                commercialtaxlbl.SetBinding(Label.TextProperty, "commercial", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label incometaxlbl = new Label();
                incometaxlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                incometaxlbl.HorizontalTextAlignment = TextAlignment.End;
                incometaxlbl.SetBinding(Label.TextProperty, "income", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label additionalcostlbl = new Label();
                additionalcostlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                additionalcostlbl.HorizontalTextAlignment = TextAlignment.End;
                additionalcostlbl.SetBinding(Label.TextProperty, "other_cost", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label totalchargeslbl = new Label();
                totalchargeslbl.Style = (Style)Application.Current.Resources["TextStyle"];
                totalchargeslbl.HorizontalTextAlignment = TextAlignment.End;
                // totalcharges and lc_total_amount are shown as bound values. Nothing in this
                // layout computes them, so the row only displays what the detail item holds.
                totalchargeslbl.SetBinding(Label.TextProperty, "totalcharges", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                Label lc_total_amountlbl = new Label();
                lc_total_amountlbl.Style = (Style)Application.Current.Resources["TextStyle"];
                lc_total_amountlbl.HorizontalTextAlignment = TextAlignment.End;
                lc_total_amountlbl.SetBinding(Label.TextProperty, "lc_total_amount", BindingMode.Default, stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));

                // The row grid mirrors the heading grid's spacing and horizontal padding so its
                // columns line up under the headings. The 15-unit top and bottom padding sets the
                // row height around the text.
                var rowgrid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 10,
                    Padding = new Thickness(10, 15, 10, 15),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand

                };
                rowgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Same seventeen widths as the heading grid, first 1.5 star, the rest 1 star.
                // Change both places together.
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Values go into the same column indexes as their headings: item 0, quantity 1, LC
                // 2 and so on up to lc_total_amount at 16.
                rowgrid.Children.Add(itemnamelbl, 0, 0);
                rowgrid.Children.Add(qtylbl, 1, 0);
                rowgrid.Children.Add(LC, 2, 0);
                rowgrid.Children.Add(ttlbl, 3, 0);
                rowgrid.Children.Add(freightcost1lbl, 4, 0);
                rowgrid.Children.Add(licenselbl, 5, 0);
                rowgrid.Children.Add(bankchargeslbl, 6, 0);
                rowgrid.Children.Add(dutycostlbl, 7, 0);
                rowgrid.Children.Add(clearingcostlbl, 8, 0);
                rowgrid.Children.Add(labourcostlbl, 9, 0);
                rowgrid.Children.Add(loadingcostlbl, 10, 0);
                rowgrid.Children.Add(freightcost2lbl, 11, 0);
                rowgrid.Children.Add(commercialtaxlbl, 12, 0);
                rowgrid.Children.Add(incometaxlbl, 13, 0);
                rowgrid.Children.Add(additionalcostlbl, 14, 0);
                rowgrid.Children.Add(totalchargeslbl, 15, 0);
                rowgrid.Children.Add(lc_total_amountlbl, 16, 0);

                // A separator line under each row. It sits in the returned StackLayout, not in the
                // grid, so it spans the full row width.
                var boxview = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                var detail_rows_layout = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children = { rowgrid, boxview }
                };
                return detail_rows_layout;
            });

            // BindingContext is set to the page so the ItemsSource path below resolves against the
            // page. The page-level BindingContext is not used for this.
            lc_CollectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                BindingContext = this,
                ItemTemplate = template,
            };
            // The items come from the page's PurchaseVoucherDetailList property. Each element
            // becomes the BindingContext of one templated row.
            lc_CollectionView.SetBinding(ItemsView.ItemsSourceProperty, "PurchaseVoucherDetailList");
            // Single selection raises SelectionChanged with at most one selected item, handled by
            // the page's landed-cost selection handler.
            lc_CollectionView.SelectionChanged += LandedCostCollectionView_SelectionChanged;
            #endregion

            StackLayout collectionViewLayout = new StackLayout
            {
                Children = { new ScrollView
                {
                    // The heading frame and the collection view sit in one StackLayout inside a
                    // single horizontal ScrollView, so both scroll sideways together and the
                    // headings stay above their columns. The scroll bar is hidden.
                    Orientation = ScrollOrientation.Horizontal,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                    Content = new StackLayout {
                        Padding = 0,
                        Spacing = 0,
                            Children = { gridHeadingFrame, lc_CollectionView }
                    }
                } },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Unlike the table, this label sets no source or BindingContext. TotalLandedCost is
            // resolved against whatever BindingContext it inherits once it is added to
            // slLandedCost.
            Label totalLandedCost = new Label();
            totalLandedCost.Style = (Style)Application.Current.Resources["TextStyle"];
            totalLandedCost.HorizontalTextAlignment = TextAlignment.End;
            // The string format puts the localized total caption, a colon and the default-currency
            // decimal format together, so the bound total is shown after the caption in that
            // currency's precision.
            totalLandedCost.SetBinding(Label.TextProperty, "TotalLandedCost", BindingMode.Default, stringFormat: $"{AppResources.TotalAmount}: {Functions.GetDecFormat(Variables.DefaultCurrencyId)}");

            // Final placement in column 0 of slLandedCost: the expander header card in row 0, the
            // scrolling table in row 1 and the total in row 2.
            slLandedCost.Children.Add(containerHeading, 0, 0);
            slLandedCost.Children.Add(collectionViewLayout, 0, 1);
            slLandedCost.Children.Add(totalLandedCost, 0, 2);
        }
    }
}
