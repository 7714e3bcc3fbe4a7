/*
 * Builds the purchase request entry page entirely in code, with all bindings resolved against the
 * binding context. Toolbar buttons appear or hide through view-model flags. The upper grid holds
 * the number, requester and approval fields plus the date and remark. Below it sits a detail list
 * fed by PurchaseRequestDetailList. The approval sections and the read-only date view start
 * hidden.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.ViewModels;
using Model;
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PurchaseRequestEntryPage : ContentPage
    {
        private StackLayout slLayout;
        private Grid MainLayout;
        private Grid UpperLayout;
        private Grid slLeft;
        private Label lblNo;
        private StackLayout slRequest;
        private StackLayout slApproveBy;
        private Entry eApproveBy;
        private StackLayout slApprove;
        private CheckBox cbApprove;
        /// <summary>
        /// Starts disabled, and its selection is two-way bound to PurchaseRequest.appr_user_by.
        /// </summary>
        private PopupPicker ppUser;
        private Grid slRight;
        private StackLayout slPrDate;
        /// <summary>
        /// Holds the editable date and time pickers, which are shown by default; slReadOnlyDate is
        /// its hidden read-only counterpart in the same date block.
        /// </summary>
        private StackLayout slEditableDate;
        private DatePicker dpPrDate;
        private TimePicker tpPrDate;
        private StackLayout slReadOnlyDate;
        private StackLayout slDetailList;
        private StackLayout headerLayout;
        private StackLayout bodyLayout;
        private StackLayout binableLayout;

        /// <summary>
        /// The page is built in code. Toolbar item visibility binds to IsShowSave, IsShowLock,
        /// IsShowUnLock and IsShowDelete on the binding context.
        /// </summary>
        private void InitializeComponent()
        {
            var saveItem = new HideableToolbarItem { Priority = 0, Text = "Save", Icon = "save.png", Order = ToolbarItemOrder.Primary, FormParent = this };
            saveItem.Clicked += Save_Clicked;
            saveItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowSave");
            ToolbarItems.Add(saveItem);

            var lockItem = new HideableToolbarItem { Priority = 1, Text = "Lock", Icon = "lock.png", Order = ToolbarItemOrder.Primary, FormParent = this };
            lockItem.Clicked += Lock_Clicked;
            lockItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowLock");
            ToolbarItems.Add(lockItem);

            var unlockItem = new HideableToolbarItem { Priority = 2, Text = "Unlock", Icon = "unlock.png", Order = ToolbarItemOrder.Primary, FormParent = this };
            unlockItem.Clicked += UnLock_Clicked;
            unlockItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowUnLock");
            ToolbarItems.Add(unlockItem);

            var deleteItem = new HideableToolbarItem { Priority = 3, Text = "Delete", Icon = "trash.png", Order = ToolbarItemOrder.Primary, FormParent = this };
            deleteItem.Clicked += Delete_Clicked;
            deleteItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowDelete");
            ToolbarItems.Add(deleteItem);

            // left column
            var slNo = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            lblNo = CreateFieldLabel("PurchaseRequisitionNo");
            slNo.Children.Add(lblNo);
            var eNo = new Entry { IsReadOnly = true, TextColor = Color.Gray };
            eNo.SetBinding(Entry.TextProperty, "PurchaseRequest.refid");
            slNo.Children.Add(eNo);

            slRequest = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            slRequest.Children.Add(CreateFieldLabel("RequestBy"));
            var eRequestBy = new Entry { IsReadOnly = true, TextColor = Color.Gray };
            eRequestBy.SetBinding(Entry.TextProperty, "PurchaseRequest.requestby_name");
            slRequest.Children.Add(eRequestBy);

            slApproveBy = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0), IsVisible = false };
            slApproveBy.Children.Add(CreateFieldLabel("ApproveBy"));
            eApproveBy = new Entry { IsReadOnly = true, TextColor = Color.Gray };
            slApproveBy.Children.Add(eApproveBy);

            slApprove = new StackLayout { Spacing = 0, IsVisible = false, Padding = new Thickness(0, 10, 0, 0) };
            var slApproveCheck = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
            cbApprove = new CheckBox { Margin = new Thickness(0, 0, 0, 5) };
            cbApprove.CheckedChanged += ApproveCheckBox_CheckedChanged;
            slApproveCheck.Children.Add(cbApprove);
            var lblApproveBy = CreateFieldLabel("ApproveBy");
            lblApproveBy.Padding = new Thickness(0, 5, 0, 0);
            var approveTap = new TapGestureRecognizer();
            approveTap.Tapped += lblApproveBy_Tapped;
            lblApproveBy.GestureRecognizers.Add(approveTap);
            slApproveCheck.Children.Add(lblApproveBy);
            slApprove.Children.Add(slApproveCheck);
            ppUser = new PopupPicker { IsEnabled = false };
            ppUser.SetBinding(PopupPicker.ItemsSourceProperty, "DataUserList");
            ppUser.SetValue(PopupPicker.DisplayMemberProperty, "userid");
            ppUser.SetValue(PopupPicker.ExtraDisplayMemberProperty, "username");
            ppUser.TitleName = Translate("ApproveBy");
            ppUser.SetBinding(PopupPicker.SelectedItemProperty, "PurchaseRequest.appr_user_by");
            ppUser.SelectedItemChanged += ppUser_SelectedItemChanged;
            ppUser.PopupClosed += ppUser_PopupClosed;
            slApprove.Children.Add(ppUser);

            slLeft = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            FlexLayout.SetGrow(slLeft, 1f);
            Grid.SetRow(slNo, 0);
            slLeft.Children.Add(slNo);
            Grid.SetRow(slRequest, 1);
            slLeft.Children.Add(slRequest);
            Grid.SetRow(slApproveBy, 2);
            slLeft.Children.Add(slApproveBy);
            Grid.SetRow(slApprove, 3);
            slLeft.Children.Add(slApprove);

            // right column
            slPrDate = new StackLayout { Spacing = 0 };
            slPrDate.Children.Add(CreateFieldLabel("Date"));
            slEditableDate = new StackLayout { Orientation = StackOrientation.Horizontal };
            dpPrDate = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand };
            dpPrDate.SetBinding(DatePicker.DateProperty, "PurchaseRequest.prdate.Date");
            slEditableDate.Children.Add(dpPrDate);
            tpPrDate = new TimePicker { Format = "h:mm tt", FontSize = 15, HorizontalOptions = LayoutOptions.FillAndExpand };
            tpPrDate.SetBinding(TimePicker.TimeProperty, "PurchaseRequest.prdate.TimeOfDay");
            slEditableDate.Children.Add(tpPrDate);
            slPrDate.Children.Add(slEditableDate);
            slReadOnlyDate = new StackLayout { IsVisible = false };
            var dtvPrDate = new DateTimeView { HorizontalOptions = LayoutOptions.FillAndExpand };
            dtvPrDate.SetBinding(DateTimeView.DateProperty, "PurchaseRequest.prdate");
            dtvPrDate.SetValue(DateTimeView.IsDateTimeProperty, true);
            dtvPrDate.SetValue(DateTimeView.IsJustLabelProperty, false);
            slReadOnlyDate.Children.Add(dtvPrDate);
            slPrDate.Children.Add(slReadOnlyDate);

            var slRemark = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            slRemark.Children.Add(CreateFieldLabel("Remark"));
            var eRemark = new Entry();
            eRemark.SetBinding(Entry.TextProperty, "PurchaseRequest.remark");
            slRemark.Children.Add(eRemark);

            slRight = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(slPrDate, 0);
            slRight.Children.Add(slPrDate);
            Grid.SetRow(slRemark, 1);
            slRight.Children.Add(slRemark);

            UpperLayout = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(UpperLayout, 0);
            UpperLayout.Children.Add(slLeft);
            UpperLayout.Children.Add(slRight);

            // detail list
            headerLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0, 5, 0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            binableLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            binableLayout.SetBinding(BindableLayout.ItemsSourceProperty, "PurchaseRequestDetailList");
            bodyLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            bodyLayout.Children.Add(binableLayout);
            slDetailList = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            slDetailList.Children.Add(headerLayout);
            slDetailList.Children.Add(bodyLayout);
            Grid.SetRow(slDetailList, 1);

            MainLayout = new Grid
            {
                Padding = new Thickness(10),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            MainLayout.Children.Add(UpperLayout);
            MainLayout.Children.Add(slDetailList);

            var scrollView = new ScrollView { Content = MainLayout };
            slLayout = new StackLayout();
            slLayout.Children.Add(scrollView);
            Content = slLayout;
        }

        private static string Translate(string key)
        {
            // The translate extension is called directly with no service provider to get a plain
            // string outside XAML.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static Label CreateFieldLabel(string textKey)
        {
            // The Resources indexer throws if no "fLabel" style is registered in the application
            // resources.
            return new Label
            {
                Text = Translate(textKey),
                Style = (Style)Application.Current.Resources["fLabel"]
            };
        }
    }
}
