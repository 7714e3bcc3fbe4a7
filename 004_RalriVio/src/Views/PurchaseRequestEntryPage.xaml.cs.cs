using RalriVio.Api.Distribution;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Helpers.Model;
using RalriVio.Lookup;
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("PrId", "PrId")]
    public partial class PurchaseRequestEntryPage : ContentPage
    {
        public bool IsLock { get; set; }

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
        private PopupPicker ppUser;
        private Grid slRight;
        private StackLayout slPrDate;
        private StackLayout slEditableDate;
        private DatePicker dpPrDate;
        private TimePicker tpPrDate;
        private StackLayout slReadOnlyDate;
        private StackLayout slDetailList;
        private StackLayout headerLayout;
        private StackLayout bodyLayout;
        private StackLayout binableLayout;

        public PurchaseRequestEntryPage()
        {
            InitializeComponent();
            // The form is marked as not loaded while the controls are built. This stops the
            // checkbox and picker handlers from writing into the request when the initial bindings
            // set their values.
            VMContext.purchaserequestvm.SetProperty(nameof(VMContext.purchaserequestvm.IsFormLoadComplete), false);
        }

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
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static Label CreateFieldLabel(string textKey)
        {
            return new Label
            {
                Text = Translate(textKey),
                Style = (Style)Application.Current.Resources["fLabel"]
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
       
            InitData();
            // This is set only after InitData, so defaults applied during InitData are not treated
            // as user edits by the change handlers.
            VMContext.purchaserequestvm.SetProperty(nameof(VMContext.purchaserequestvm.IsFormLoadComplete), true);
            // IsLock reflects the loaded request's is_locked flag after InitData.
            IsLock = VMContext.purchaserequestvm.DataList.PurchaseRequest.is_locked == 1;
        }

        protected override bool OnBackButtonPressed()
        {
            bool btnBackPress = base.OnBackButtonPressed();
            if (Application.Current.Properties.ContainsKey(GlobalVar.SETTING_COMMON))
            {
                VALNOTEC_Common.Entity.SettingCommon settingCommon =
                    (VALNOTEC_Common.Entity.SettingCommon)Application.Current.Properties[GlobalVar.SETTING_COMMON];
                // On back, the editor leaves the request's hub group with a cancel action. This
                // happens only when common settings are present and the hub is connected.
                if (VMContext.loginvm.IsHubConnect)
                    VMContext.purchaserequestvm.LeaveGroup(VMContext.purchaserequestvm.DataList.PurchaseRequest.pr_no, HubActionType.ON_CANCEL);
            }
            return btnBackPress;
        }

        private void InitData()
        {
            if (VMContext.purchaserequestvm.DataList == null || string.IsNullOrEmpty(VMContext.purchaserequestvm.DataList.PurchaseRequest.pr_no))
            {
                //mean new pr
                if (string.IsNullOrEmpty(VMContext.purchaserequestvm.LookupRequestBy.userid))
                {
                    var user_id = Application.Current.Properties[VarGlobal.DATA_USER_ID_ALIAS].ToString();
                    VMContext.purchaserequestvm.LookupRequestBy.userid = user_id;
                    VMContext.purchaserequestvm.LookupApproveBy.userid = user_id;
                    var all_user_list = (List<Model.Domain.Users>)Application.Current.Properties[VarGlobal.ALL_USER_LIST];
                    var user = all_user_list.FirstOrDefault(x => x.userid == VMContext.purchaserequestvm.LookupRequestBy.userid);
                    if (user != null)
                    {
                        VMContext.purchaserequestvm.LookupRequestBy.user_name = user.username;
                        VMContext.purchaserequestvm.LookupApproveBy.user_name = user.username;
                    }
                }
                CheckApprove();
            }
        }

        private void Save_Clicked(object sender, EventArgs e)
        {
            if (btnSaveClick())
            {
                MessagingCenter.Send(this, "SaveAndClose");
            }
        }
        private async void Delete_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Confirmation", "Are you sure want to delete?", "Yes", "No") == false)
                return;
            // Confirmation comes first. A non-editable form still gets the prompt and then the
            // error.
            if (!VMContext.purchaserequestvm.IsEditableRequest)
            {
                await DisplayAlert("Error", "Form not editable", "Ok");
                return;
            }
            // The request is marked inactive before sending, so the server receives the deleted
            // state together with a Cancelled transaction entry.
            VMContext.purchaserequestvm.DataList.PurchaseRequest.is_active = 0;
            var task = await VMContext.purchaserequestvm.DeletePurchaseRequest(
                new Helpers.Parameter.APIParam.APIParamPurchaseRequest()
                {
                    data = new Helpers.Parameter.APIParam.APIDataParamPR()
                    {
                        PurchaseRequest = VMContext.purchaserequestvm.DataList.PurchaseRequest,
                        PurchaseRequestDetailList = VMContext.purchaserequestvm.DataList.PurchaseRequestDetailList,
                        pr_item_qty_list = VMContext.purchaserequestvm.DataList.PurchaseRequestDetailList.Sum(x => x.qty).ToString(),
                        ismTrans = new List<ISMTrans>()
                        {
                            new ISMTrans()
                            {
                                errlog = "Cancelled",
                                doch1_no = VMContext.purchaserequestvm.DataList.PurchaseRequest.pr_no,
                                debtorid = VMContext.purchaserequestvm.DataList.PurchaseRequest.debtorid,
                                is_active = 0
                            }
                        },
                        api_from = "APP"
                    }
                }
                );
            // An expired token goes to the login flow before any success or error handling.
            if (task.IsExpired)
                VMContext.loginvm.GotoTokenExpired();
            else if (task.IsSuccess)
            {
                // The group string is the admin group and the request number joined by a comma.
                // Other users hear about the deletion only when the hub is connected.
                if(VMContext.loginvm.IsHubConnect)
                    VMContext.purchaserequestvm.HubSendMessage($"{HubDefaultGroup._admin},{VMContext.purchaserequestvm.DataList.PurchaseRequest.pr_no}", HubActionType.ON_DELETE);
                MessagingCenter.Send(this, "SaveAndClose");
            }
            else
                await DisplayAlert("Error Trans", task.Message, "Ok");
        }
        private void Lock_Clicked(object sender, EventArgs e)
        {
            if (btnSaveClick(
                nameof(VMContext.purchaserequestvm.DataList.PurchaseRequest.is_locked),
                1))
            {
                MessagingCenter.Send(this, "SaveAndClose");
            }
        }
        private void UnLock_Clicked(object sender, EventArgs e)
        {
            if (btnSaveClick(
                nameof(VMContext.purchaserequestvm.DataList.PurchaseRequest.is_locked),
                0))
            {
                MessagingCenter.Send(this, "SaveAndClose");
            }
        }
        private void ApproveCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            slApproveBy.IsVisible = e.Value;
            if (!e.Value)
            {
                eApproveBy.Text = null;
            }
            // The earlier lines only change visibility and run during load too. Model writes below
            // wait until the form has finished loading.
            if (!VMContext.purchaserequestvm.IsFormLoadComplete)
                return;
            if (VMContext.purchaserequestvm.DataList == null)
                return;
            // A null approver becomes empty so later comparisons and saves see a string.
            if (VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_user_by == null)
                VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_user_by = string.Empty;
            if (e.Value)
                VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_code = RequestApproveType.YES;
            else
            {
                // The approver is cleared only when the request was approved before, so unticking
                // an unapproved request keeps the chosen approver.
                if (VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_code == RequestApproveType.YES)
                    VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_user_by = string.Empty;
                VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_code = RequestApproveType.NO;
            }
        }
        private void ppUser_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Picker changes raised by the initial binding, or a cleared selection, must not
            // overwrite appr_user_by.
            if (!VMContext.purchaserequestvm.IsFormLoadComplete)
                return;
            if (e.SelectedItem == null)
                return;
            if (VMContext.purchaserequestvm.DataList == null)
                return;
            VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_user_by = ((Model.Domain.Users)e.SelectedItem).userid;
        }
        private void ppUser_PopupClosed(object sender, EventArgs e)
        {
            CheckApprove();
        }

        private void CheckApprove()
        {
            if (VMContext.purchaserequestvm.DataList == null)
                return;

            // When an approver is assigned, the approve controls are shown only to that user. With
            // no approver, they show only if the request is already approved, and the name shown
            // is the current user's.
            if (!string.IsNullOrEmpty(VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_user_by))
                slApprove.IsVisible = VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_user_by == Application.Current.Properties[VarGlobal.DATA_USER_ID_ALIAS].ToString();
            else
            {
                slApprove.IsVisible = VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_code == RequestApproveType.YES;
                if (slApprove.IsVisible) eApproveBy.Text = Application.Current.Properties[VarGlobal.DATA_USER_NAME_ALIAS].ToString();
            }
        }

        private bool btnSaveClick(string editColumn = null, int? editValue = null)
        {
            bool isNew = string.IsNullOrEmpty(VMContext.purchaserequestvm.DataList.PurchaseRequest.pr_no);
            bool isLock = VMContext.purchaserequestvm.DataList.PurchaseRequest.is_locked == 1;
            // The hub group is keyed by pr_no, so for a new request this joins with an empty
            // number.
            if (VMContext.loginvm.IsHubConnect)
                VMContext.purchaserequestvm.JoinGroup(VMContext.purchaserequestvm.DataList.PurchaseRequest.pr_no, HubActionType.ON_UPDATE);

            if (isNew)
                VMContext.purchaserequestvm.DataList.PurchaseRequestDetailList.All(x => { x.pr_no = VarGlobal.AUTO_GEN_DOC_NO; return true; });

            if (isLock)
            {
                VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_code = VMContext.purchaserequestvm.IsApprove ? RequestApproveType.YES : RequestApproveType.NO;
                VMContext.purchaserequestvm.DataList.PurchaseRequest.is_locked = 1;
            }
            else
            {
                VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_code = RequestApproveType.NO;
                VMContext.purchaserequestvm.DataList.PurchaseRequest.is_locked = 0;
            }

            // This runs after the lock and approve block, so the value passed by Lock or Unlock
            // replaces the is_locked set at 439 or 444. editColumn must name an int property on
            // PurchaseRequest, because the value is boxed as int.
            if (editValue.HasValue && !string.IsNullOrEmpty(editColumn))
                VMContext.purchaserequestvm.DataList.PurchaseRequest.GetType().GetProperty(editColumn).SetValue(VMContext.purchaserequestvm.DataList.PurchaseRequest, editValue.Value);
            // For an existing request, appr_code is recomputed from IsApprove. This replaces the
            // NO set at 443 for unlocked requests. For a new request, 443's NO stays unless the
            // request is locked.
            if (!isNew)
            {
                if (VMContext.purchaserequestvm.IsApprove)
                {
                    VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_code = RequestApproveType.YES;
                }
                else
                    VMContext.purchaserequestvm.DataList.PurchaseRequest.appr_code = RequestApproveType.NO;
            }
            // Every save path returns true, so callers always send SaveAndClose.
            return true;
        }
    }
}
