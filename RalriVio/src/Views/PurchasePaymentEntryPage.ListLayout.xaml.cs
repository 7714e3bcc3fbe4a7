/*
 * Builds the purchase-payment entry page's list in code: a framed header row of column titles and
 * a data template that draws one row per invoice item. Header and rows use the same seven-column
 * layout (the page's cold three times, voucold, then three equal star columns), so each title sits
 * over its values. Tablet and mobile labels are placed side by side in that grid, and their
 * IsVisible is bound to IsVisibleTabletLabel or IsVisibleMobileLabel, so those two page properties
 * decide which set shows. Each row formats amounts with the decimal format for
 * PurchaseCashPaid.currid, calls DoProcessAfterChanges when its checkbox changes, and opens
 * details on tap. The header is added to headerLayout and the template is set on binableLayout.
 */
using RalriVio.Globals;
using Xamarin.Forms;

namespace RalriVio.Views;

public partial class PurchasePaymentEntryPage : ContentPage
{
    /// <summary>
    /// Creates the header titles, lays them out in a one-row grid inside an HFrame-styled frame,
    /// and appends that frame to headerLayout; each call adds another frame, since nothing is
    /// removed first.
    /// </summary>
    private void InitializeHeader()
    {
        Label lblvochid = new()
        {
            Text = RalriVio.Resources.AppResources.VoucherId + "/" + RalriVio.Resources.AppResources.Date,
            Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            HorizontalTextAlignment = TextAlignment.Start
        };

        // With no source given, this binding resolves against the BindingContext the label
        // inherits from the page, so IsVisibleTabletLabel is read from there.
        lblvochid.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

        Label lblvoch = new()
        {
            Text = RalriVio.Resources.AppResources.Voucher,  
            Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            HorizontalTextAlignment = TextAlignment.Start
        };

        lblvoch.SetBinding(IsVisibleProperty, "IsVisibleMobileLabel");

        Label totalamt = new()
        {
            Text = RalriVio.Resources.AppResources.TotalAmount,
            Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            HorizontalTextAlignment = TextAlignment.End
        };

        totalamt.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

        Label prevbal = new()
        {
            Text = RalriVio.Resources.AppResources.PrevBalance,  
            Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            HorizontalTextAlignment = TextAlignment.End
        };

        prevbal.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");
        
        // The payment, discount and current balance titles get no visibility binding and show in
        // both tablet and mobile layouts.
        Label paidamt = new()
        {
            Text = RalriVio.Resources.AppResources.PurchasePayment,
            Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            HorizontalTextAlignment = TextAlignment.End
        };
        
        Label currdisc = new()
        {
            Text = RalriVio.Resources.AppResources.CurrentDiscount,
            Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            HorizontalTextAlignment = TextAlignment.End
        };
        
        Label currbal = new()
        {
            Text = RalriVio.Resources.AppResources.CurrentBalance,
            Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            HorizontalTextAlignment = TextAlignment.End,
            LineHeight = 0.5
        };

        Grid headerGrid = new()
        {
            ColumnSpacing = 0,
            RowSpacing = 0,
            BackgroundColor = Color.Transparent,
            Padding = new Thickness(10, 10, 10, 5)
        };
        // One Auto row and seven columns; the same cold instance fills columns 0 to 2, and the row
        // template below repeats this exact list so the columns match.
        headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        headerGrid.ColumnDefinitions.Add(cold);
        headerGrid.ColumnDefinitions.Add(cold);
        headerGrid.ColumnDefinitions.Add(cold);
        headerGrid.ColumnDefinitions.Add(voucold);
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // Children.Add takes column then row: tablet titles go in columns 0 to 2, the single
        // mobile title in column 3, and the shared amount titles in columns 4 to 6.
        headerGrid.Children.Add(lblvochid, 0, 0);
        headerGrid.Children.Add(totalamt, 1, 0);
        headerGrid.Children.Add(prevbal, 2, 0);
        headerGrid.Children.Add(lblvoch, 3, 0);
        headerGrid.Children.Add(currdisc, 4, 0);
        headerGrid.Children.Add(paidamt, 5, 0);
        headerGrid.Children.Add(currbal, 6, 0);

        Frame headerFrame = new()
        {
            Style = (Style)Application.Current.Resources["HFrame"],
            Content = new StackLayout()
            {
                Children = { headerGrid }
            }   
        };

        headerLayout.Children.Add(headerFrame);
    }

    /// <summary>
    /// Builds the row template and attaches it to binableLayout; the factory lambda runs once for
    /// each row that layout creates, so every row gets its own labels, checkboxes and tap
    /// recognizer.
    /// </summary>
    private void InitializeBody()
    {

        DataTemplate cmdTemplate = new DataTemplate(() =>
        {
            Label vochno = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            vochno.SetBinding(Label.TextProperty, "voucher_ref_id");
            // Inside the template the BindingContext is the invoice item, so source: this is
            // needed to read the visibility flags from the page rather than from the item.
            vochno.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            Label vochno_mobile = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start
            };

            // The mobile label folds its title into the format; for a voucher_ref_id of 15 it
            // shows the VoucherId text, a colon, a space and 15.
            vochno_mobile.SetBinding(Label.TextProperty, "voucher_ref_id", stringFormat: RalriVio.Resources.AppResources.VoucherId + ": {0}");
            vochno_mobile.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

            Label tddate = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start
            };

            // Tablet and mobile dates use the same Variables.DateTimeFormat and differ only in
            // alignment, visibility and grid row.
            tddate.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);
            tddate.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            Label tddate_mobile = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };

            tddate_mobile.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);
            tddate_mobile.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

            Label tdtotalamt = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            // The decimal format is computed from PurchaseCashPaid.currid when the row is built,
            // so a later change of currid only affects rows created afterwards.
            tdtotalamt.SetBinding(Label.TextProperty, "total", stringFormat: Functions.GetDecFormat(PurchaseCashPaid.currid));
            tdtotalamt.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            Label tdtotalamt_mobile = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };

            // The mobile amount uses the same decimal format string as the tablet one with the
            // TotalAmount title and ": " put in front of it.
            tdtotalamt_mobile.SetBinding(Label.TextProperty, "total", stringFormat: RalriVio.Resources.AppResources.TotalAmount + ": " + Functions.GetDecFormat(PurchaseCashPaid.currid));
            tdtotalamt_mobile.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

            Label tdprevbal = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            tdprevbal.SetBinding(Label.TextProperty, "total_balance", stringFormat: Functions.GetDecFormat(PurchaseCashPaid.currid));
            tdprevbal.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            Label tdprevbal_mobile = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };

            tdprevbal_mobile.SetBinding(Label.TextProperty, "total_balance", stringFormat: RalriVio.Resources.AppResources.PrevBalance + ": " + Functions.GetDecFormat(PurchaseCashPaid.currid));
            tdprevbal_mobile.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

            Label tdcurrdisc = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            // Discount, paid and current balance have no visibility binding and stay visible in
            // both layouts, in columns 4 to 6.
            tdcurrdisc.SetBinding(Label.TextProperty, "current_discount", stringFormat: Functions.GetDecFormat(PurchaseCashPaid.currid));

            Label tdPaid = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            tdPaid.SetBinding(Label.TextProperty, "current_paid", stringFormat: Functions.GetDecFormat(PurchaseCashPaid.currid));

            Label tdbal = new()
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            tdbal.SetBinding(Label.TextProperty, "current_balance", stringFormat: Functions.GetDecFormat(PurchaseCashPaid.currid));

            CheckBox checkbox = new()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            // Both checkboxes bind isselectedrow on the same item; CheckedChanged is raised
            // whenever IsChecked changes, including when the binding sets it, and each time
            // DoProcessAfterChanges runs.
            checkbox.SetBinding(CheckBox.IsCheckedProperty, "isselectedrow");
            checkbox.CheckedChanged += (sd, er) =>
            {
                DoProcessAfterChanges();
            };

            CheckBox checkbox_mobile = new()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            checkbox_mobile.SetBinding(CheckBox.IsCheckedProperty, "isselectedrow");
            checkbox_mobile.CheckedChanged += (sd, er) =>
            {
                DoProcessAfterChanges();
            };

            Grid grid = new()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 5, 10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The row background comes from the item's backgroundColor property.
            grid.SetBinding(BackgroundColorProperty, "backgroundColor");
            // Six rows: row 0 holds the voucher labels, row 1 the tablet date, rows 2 to 4 the
            // mobile date, total and previous balance, and row 5 the checkboxes; rows 1 to 4 use
            // the page's own row definitions.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(rowd_date);
            grid.RowDefinitions.Add(rowd_date_mobile);
            grid.RowDefinitions.Add(rowd_amt_mobile);
            grid.RowDefinitions.Add(rowd_bal_mobile);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Same column list as the header, so each value lines up under its title.
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(voucold);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Tablet values fill columns 0 to 2 and the mobile values stack down column 3, with
            // each layout's checkbox in row 5 of its own column.
            grid.Children.Add(vochno, 0, 0);
            grid.Children.Add(tddate, 0, 1);
            grid.Children.Add(checkbox, 0, 5);
            grid.Children.Add(tdtotalamt, 1, 0);
            grid.Children.Add(tdprevbal, 2, 0);
            grid.Children.Add(vochno_mobile, 3, 0);
            grid.Children.Add(tddate_mobile, 3, 2);
            grid.Children.Add(tdtotalamt_mobile, 3, 3);
            grid.Children.Add(tdprevbal_mobile, 3, 4);
            grid.Children.Add(checkbox_mobile, 3, 5);
            grid.Children.Add(tdcurrdisc, 4, 0);
            grid.Children.Add(tdPaid, 5, 0);
            grid.Children.Add(tdbal, 6, 0);


            // A SeparatorLine-styled box under the grid divides consecutive rows.
            BoxView bv = new()
            {
                Style = (Style)Application.Current.Resources["SeparatorLine"]
            };

            StackLayout sl = new()
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    grid,
                    bv
                }
            };

            // The recognizer is attached to the whole row stack, so a tap anywhere on the row runs
            // OpenCashDetailsAsync.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Command = new Command(async (param) => await OpenCashDetailsAsync(param));
            // "." passes the whole invoice item to OpenCashDetailsAsync.
            tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            sl.GestureRecognizers.Add(tgr);

            return sl;
        });

        // Each item in binableLayout's items gets one StackLayout from the factory above.
        BindableLayout.SetItemTemplate(binableLayout, cmdTemplate);
    }
}
