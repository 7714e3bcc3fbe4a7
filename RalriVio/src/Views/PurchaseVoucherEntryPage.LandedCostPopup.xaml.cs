/*
 * Builds and shows a code-only popup for editing the landed-cost charges of the page's
 * SelectedDetail purchase voucher line. Every charge field is a NumericEntry bound to a
 * SelectedDetail property, and every value change calls PurchaseManager.CalculateLandedCost on
 * that detail with the voucher currency. Optional charges appear only when their option flag is
 * set or the detail already holds a positive amount. They are laid out two per grid row below the
 * fixed LC/TT row, followed by the total fields. Save writes the detail back into
 * PurchaseVoucherDetailList, rebuilds the voucher's detail array, recalculates totals and closes
 * the popup, while cancel only closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using RalriVio.Controls;

using Xamarin.Essentials;


namespace RalriVio.Views
{

    public partial class PurchaseVoucherEntryPage : ContentPage
    {

        /// <summary>
        /// Rebuilds the whole popup each time it is called, and the returned task completes once
        /// the popup has been pushed. Editing and saving happen later, inside the gesture and
        /// value-changed handlers created here, which all close over this page's SelectedDetail and
        /// PurchaseVoucher.
        /// </summary>
        async Task OpenLandedCostPopup()
        {
            var save = new Image { Source = "save.png", HeightRequest = 30, WidthRequest = 30, HorizontalOptions = LayoutOptions.EndAndExpand };
            var saveTap = new TapGestureRecognizer();
            saveTap.Tapped += async (sd, er) =>
            {
                // Guard against re-entry while a save is still awaiting, for example from a double
                // tap. The flag is cleared in finally, so a failed save still lets the user tap
                // again.
                if (IsTappedLandedCostSave)
                    return;
                try
                {
                    IsTappedLandedCostSave = true;
                    // Matches the edited line by detailno; IndexOf from Xamarin.Forms.Internals
                    // returns -1 when nothing matches, and in that case the list is left unchanged
                    // but the voucher array below is still rebuilt from it.
                    int index = PurchaseVoucherDetailList.IndexOf(d => d.detailno == SelectedDetail.detailno);
                    if (index >= 0)
                    {
                        // A quantity of zero drops the line from the list instead of saving it, so
                        // an emptied line disappears from the voucher on save.
                        if (SelectedDetail.qty == 0)
                            PurchaseVoucherDetailList.RemoveAt(index);
                        else
                            PurchaseVoucherDetailList[index] = SelectedDetail;
                    }
                    // The detail array is first replaced with an empty one and then rebuilt from
                    // the list through Extensions.Add, so PurchaseVoucherDetailList is what ends
                    // up in purchase_vouchers_details.
                    PurchaseVoucher.purchase_vouchers_details = new purchase_voucher_detail[0];
                    PurchaseVoucher.purchase_vouchers_details = RalriVio.Globals.Extensions.Add(PurchaseVoucher.purchase_vouchers_details, PurchaseVoucherDetailList.ToArray());
                    vd.PurchaseVoucher = PurchaseVoucher;
                    // Totals are recalculated only after the list, the detail array and vd have
                    // been updated. If any step up to the pop throws, the popup stays open and the
                    // error dialog is shown instead.
                    CalculateTotalLandedCost();
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch (Exception ex)
                {
                    // The exception message goes to the error dialog; nothing already written to
                    // the list or voucher earlier in the try block is rolled back.
                    await AlertDialog.ShowErrorDialog(ex.Message, null, null);
                }
                finally
                {
                    IsTappedLandedCostSave = false;
                }
            };
            save.GestureRecognizers.Add(saveTap);
            // Cancel only pops the popup; it does not touch PurchaseVoucherDetailList or the
            // voucher's detail array.
            var cancel = new IconView { Foreground = Color.White, Source = "back.png", HeightRequest = 30, WidthRequest = 30 };
            cancel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async (ob) =>
                {
                    await PopupNavigation.Instance.PopAsync(true);
                })
            });
            // Header row holding cancel, title and save; save's EndAndExpand option pushes it to
            // the right edge.
            var header = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Children = {
                cancel,
                new Label{Text = AppResources.LandedCost, FontSize=18,Style = (Style)Application.Current.Resources["BoldTextStyle"],TextColor=Color.White,Padding=new Thickness(10,0,0,0)},
                save,
            }
            };

            // Shows the item of the detail being edited above the charge grid.
            var item_info = new Controls.ItemInfoView()
            {
                Item = SelectedDetail.item
            };

            var lc_label = new Label { Text = "LC", Style = (Style)Application.Current.Resources["TextStyle"] };

            // LC is formatted with the voucher's currency, as are TT and freight 1; the later
            // charge fields use Variables.DefaultCurrencyId instead.
            var lc_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(PurchaseVoucher.currid),
                IsSetBackgroundColor = true
            };
            // The binding path is resolved against the popup's BindingContext, which is this page
            // (set below), so "SelectedDetail.lc" reads and writes the page's SelectedDetail.
            lc_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.lc");
            // Each change re-runs the landed-cost calculation on the whole detail, always passing
            // the voucher currency whatever format the field uses.
            lc_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var lc_sl = new StackLayout
            {
                Children = { lc_label, lc_entry }
            };
            var ttcs_label = new Label { Text = "TT", Style = (Style)Application.Current.Resources["TextStyle"] };
            // TT is read-only and grey, so its value changes only through its binding; its handler
            // still re-runs the calculation whenever that happens.
            var ttcs_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(PurchaseVoucher.currid),
                IsSetBackgroundColor = true,
                TextColor = Color.Gray,
                IsReadOnly = true
            };
            ttcs_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.tt");
            ttcs_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var ttcs_sl = new StackLayout
            {
                Children = { ttcs_label, ttcs_entry }
            };
            // Freight 1 is the last field formatted with the voucher currency.
            var fr1_label = new Label { Text = AppResources.FreightCost1, Style = (Style)Application.Current.Resources["TextStyle"] };
            var fr1_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(PurchaseVoucher.currid),
                IsSetBackgroundColor = true
            };
            fr1_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.transport_cost1");
            fr1_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var fr1_sl = new StackLayout
            {
                Children = { fr1_label, fr1_entry }
            };
            // From licence onward the display format uses the default currency, while the
            // calculation below still receives PurchaseVoucher.currid.
            var lic_label = new Label { Text = AppResources.License, Style = (Style)Application.Current.Resources["TextStyle"] };
            var lic_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            lic_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.license");
            lic_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var lic_sl = new StackLayout
            {
                Children = { lic_label, lic_entry }
            };
            // Bank charges follow the same pattern: default-currency format, bound to
            // SelectedDetail.bank, recalculation on change.
            var bc_label = new Label { Text = AppResources.BankCharges, Style = (Style)Application.Current.Resources["TextStyle"] };
            var bc_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            bc_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.bank");
            bc_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var bc_sl = new StackLayout
            {
                Children = { bc_label, bc_entry }
            };
            // Duty cost, bound to SelectedDetail.duty_cost.
            var dc_label = new Label { Text = AppResources.DutyCost, Style = (Style)Application.Current.Resources["TextStyle"] };
            var dc_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            dc_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.duty_cost");
            dc_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var dc_sl = new StackLayout
            {
                Children = { dc_label, dc_entry }
            };
            var cc_label = new Label { Text = AppResources.Clearing, Style = (Style)Application.Current.Resources["TextStyle"] };
            var cc_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            cc_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.clearing");
            cc_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var cc_sl = new StackLayout
            {
                Children = { cc_label, cc_entry }
            };
            // Labour, bound to SelectedDetail.labour.
            var lb_label = new Label { Text = AppResources.Labour, Style = (Style)Application.Current.Resources["TextStyle"] };
            var lb_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            lb_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.labour");
            lb_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var lb_sl = new StackLayout
            {
                Children = { lb_label, lb_entry }
            };
            // Loading charge, bound to SelectedDetail.loading, with its own label and stack names
            // so they don't clash with the LC field.
            var lc_label_2 = new Label { Text = AppResources.LCLoading, Style = (Style)Application.Current.Resources["TextStyle"] };
            var lc_entry_2 = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            lc_entry_2.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.loading");
            lc_entry_2.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var lc_sl_2 = new StackLayout
            {
                Children = { lc_label_2, lc_entry_2 }
            };
            var fr2_label = new Label { Text = AppResources.FreightCost2, Style = (Style)Application.Current.Resources["TextStyle"] };
            var fr2_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            fr2_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.transport_cost2");
            fr2_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var fr2_sl = new StackLayout
            {
                Children = { fr2_label, fr2_entry }
            };
            // Commercial tax, bound to SelectedDetail.commercial.
            var cot_label = new Label { Text = AppResources.CommercialTax, Style = (Style)Application.Current.Resources["TextStyle"] };
            var cot_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            cot_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.commercial");
            cot_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var cot_sl = new StackLayout
            {
                Children = { cot_label, cot_entry }
            };
            var int_label = new Label { Text = AppResources.IncomeTax, Style = (Style)Application.Current.Resources["TextStyle"] };
            var int_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            int_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.income");
            int_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var int_sl = new StackLayout
            {
                Children = { int_label, int_entry }
            };
            // Additional cost, bound to SelectedDetail.other_cost.
            var oc_label = new Label { Text = AppResources.AdditionalCost, Style = (Style)Application.Current.Resources["TextStyle"] };
            var oc_entry = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Numeric,
                FormatString = RalriVio.Globals.Functions.GetDecFormat(Variables.DefaultCurrencyId)
            };
            oc_entry.SetBinding(NumericEntry.NumberValueProperty, "SelectedDetail.other_cost");
            oc_entry.NumberValueChanged += (sd, er) =>
            {
                PurchaseManager.CalculateLandedCost(SelectedDetail, PurchaseVoucher.currid);
            };
            var oc_sl = new StackLayout
            {
                Children = { oc_label, oc_entry }
            };
            var tt_label = new Label { Text = AppResources.TotalCharges, Style = (Style)Application.Current.Resources["TextStyle"] };
            // Total charges is shown in a plain read-only Entry; its binding uses a
            // default-currency string format, so it shows whatever value
            // SelectedDetail.totalcharges holds after recalculation.
            var tt = new Entry { HorizontalTextAlignment = TextAlignment.End, IsReadOnly = true, TextColor = Color.Gray };
            tt.SetBinding(Entry.TextProperty, new Binding("SelectedDetail.totalcharges", stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId)));
            var tt_sl = new StackLayout
            {
                Children = { tt_label, tt }
            };
            var lc_total_label = new Label { Text = AppResources.LCTotalAmount, Style = (Style)Application.Current.Resources["TextStyle"] };
            // LC total amount, displayed the same way as total charges.
            var lc_total = new Entry { HorizontalTextAlignment = TextAlignment.End, IsReadOnly = true, TextColor = Color.Gray };
            lc_total.SetBinding(Entry.TextProperty, "SelectedDetail.lc_total_amount", stringFormat: Functions.GetDecFormat(Variables.DefaultCurrencyId));
            var lc_total_sl = new StackLayout
            {
                Children = { lc_total_label, lc_total }
            };

            // Eight auto-height rows and two equal-width columns cover the largest layout. Row 0
            // holds LC/TT; with all eleven optional fields, rows 1 to 6 hold them, the
            // total-charges field shares row 6, and the LC total takes row 7.
            var grid = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 10,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid.Children.Add(lc_sl, 0, 0);
            grid.Children.Add(ttcs_sl, 1, 0);

            // rowInd is the next column (0 or 1) and min is the current grid row; min starts at 0
            // because row 0 is already used by LC/TT.
            var rows = new List<StackLayout>();
            int rowInd = 0, min = 0;
            // Each optional field is shown when its option flag is on or the detail already has a
            // positive amount, so a saved non-zero charge stays visible even if its option is off.
            if (Options.options.LCFR1 || SelectedDetail.transport_cost1 > 0)
                rows.Add(fr1_sl);
            if (Options.options.LCLIC || SelectedDetail.license > 0)
                rows.Add(lic_sl);
            if (Options.options.LCBAK || SelectedDetail.bank > 0)
                rows.Add(bc_sl);
            if (Options.options.LCCDY || SelectedDetail.duty_cost > 0)
                rows.Add(dc_sl);
            if (Options.options.LCCLE || SelectedDetail.clearing > 0)
                rows.Add(cc_sl);
            if (Options.options.LCLAB || SelectedDetail.labour > 0)
                rows.Add(lb_sl);
            if (Options.options.LCLOA || SelectedDetail.loading > 0)
                rows.Add(lc_sl_2);
            if (Options.options.LCFR2 || SelectedDetail.transport_cost2 > 0)
                rows.Add(fr2_sl);
            if (Options.options.LCCOT || SelectedDetail.commercial > 0)
                rows.Add(cot_sl);
            if (Options.options.LCINT || SelectedDetail.income > 0)
                rows.Add(int_sl);
            if (Options.options.LCOTC || SelectedDetail.other_cost > 0)
                rows.Add(oc_sl);

            if (rows.Count > 0)
            {
                // Fills fields left to right, two per row. The row number advances only when a
                // field starts in column 0: three fields go to (0,1), (1,1) and (0,2), so min ends
                // on the last row used.
                foreach (var row in rows)
                {
                    if (rowInd == 0)
                        min = min + 1;
                    grid.Children.Add(row, rowInd, min);
                    if (rowInd == 0)
                        rowInd = 1;
                    else if (rowInd == 1)
                        rowInd = 0;
                }
            }
            // An even count (including zero) leaves the last row full, so both totals go side by
            // side on a new row. With zero fields min becomes 1; with two fields at (0,1) and
            // (1,1) the totals go on row 2.
            if (rows.Count % 2 == 0)
            {
                min = min + 1;
                grid.Children.Add(tt_sl, 0, min);
                grid.Children.Add(lc_total_sl, 1, min);
            }
            else
            {
                // An odd count leaves column 1 of the last row free, so total charges fills it and
                // the LC total goes alone on the next row across both columns. With three fields,
                // total charges goes to (1,2) and the LC total to row 3.
                grid.Children.Add(tt_sl, 1, min);
                min = min + 1;
                grid.Children.Add(lc_total_sl, 0, min);
                Grid.SetColumnSpan(lc_total_sl, 2);
            }


            // Only the item info and the grid scroll; the header sits outside the ScrollView, so
            // save and cancel stay visible with a long list of charges.
            var grd = new ScrollView
            {
                Content = new StackLayout
                {
                    Children = {
                    item_info,
                    grid
                },
                    Padding = new Thickness(10, 0, 10, 10)
                },
                Margin = new Thickness(0, 5, 0, 0)
            };

            // White, zero-padding frame that fills the popup with the header and the scrolling
            // content.
            var mainSL = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                    header,
                    grd
                }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Setting BindingContext to the page makes every "SelectedDetail.*" binding above
            // work. Because background taps don't close the popup, the header icons are the only
            // on-screen way out.
            var lcPopup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = mainSL,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            // Clears IsTappedLandedCost once the popup appears; nothing else in this method reads
            // or sets that flag.
            lcPopup.Appearing += (sd, er) =>
            {
                IsTappedLandedCost = false;
            };
            // Pushed without animation, while both save and cancel pop with animation.
            await PopupNavigation.Instance.PushAsync(lcPopup, false);
        }

    }
}
