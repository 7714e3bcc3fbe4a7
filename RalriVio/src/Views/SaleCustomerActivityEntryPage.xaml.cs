/*
 * Records a sales activity for one customer on a Xamarin.Forms page. Shell navigation sets
 * CustomerId, which loads the customer list on the main thread, builds a fresh activity object and
 * registers the validation rules. Picking a medium of phone, sms or email fills the recipient from
 * the matched customer. Save validates the form and checks the device clock. If the user confirms,
 * it sends an email or SMS, then stores the activity through the API under a shared semaphore and
 * locks the form on success.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(CustomerId), nameof(CustomerId))]
    public partial class SaleCustomerActivityEntryPage : ContentPage
    {
        /// <summary>
        /// Blocks repeated taps on Save while a save is running; Save_Clicked sets and clears it.
        /// </summary>
        private bool isBusy;
        private bool isVisibleSave = true;
        private List<SaleCustomer> saleCustomerList;
        private string customerId;
        private SaleCustomerActivity saleCustomerActivity;
        private IDAndNameString selectedActivity;
        private IDAndNameString selectedMedia;
        /// <summary>
        /// Backing field for sendTo: the recipient Save uses. It is pre-filled by
        /// ppUsedMedia_SelectedItemChanged.
        /// </summary>
        private string sendto;

        public List<IDAndNameString> DataActivityList { get; set; }
        public List<IDAndNameString> DataMediaList { get; set; }

        public List<SaleCustomer> SaleCustomerList
        {
            get => saleCustomerList;
            set
            {
                saleCustomerList = value;
                OnPropertyChanged(nameof(SaleCustomerList));
            }
        }

        public string CustomerId
        {
            get => customerId;
            set
            {
                customerId = value;

                // The setter returns before this work finishes, so SaleCustomerActivity stays null
                // until GetData completes. GetNewObj must run after the list is loaded so its
                // customer lookup can find a match.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await GetData();

                    SaleCustomerActivity = GetNewObj();
                    SetupValidation();
                });

                OnPropertyChanged(nameof(CustomerId));
            }
        }

        public SaleCustomerActivity SaleCustomerActivity
        {
            get => saleCustomerActivity;
            set
            {
                saleCustomerActivity = value;
                OnPropertyChanged(nameof(SaleCustomerActivity));
            }
        }

        public IDAndNameString SelectedActivity
        {
            get => selectedActivity;
            set
            {
                selectedActivity = value;
                OnPropertyChanged(nameof(SelectedActivity));
            }
        }

        public IDAndNameString SelectedMedia
        {
            get => selectedMedia;
            set
            {
                selectedMedia = value;
                OnPropertyChanged(nameof(SelectedMedia));
            }
        }

        public string sendTo
        {
            get => sendto;
            set
            {
                sendto = value;
                OnPropertyChanged(nameof(sendTo));
            }
        }
        public bool IsVisibleSave
        {
            get => isVisibleSave;
            set
            {
                isVisibleSave = value;
                OnPropertyChanged(nameof(IsVisibleSave));
            }
        }

        public SaleCustomerActivityEntryPage()
        {
            InitializeComponent();

            // ToList gives the page its own lists, separate from the shared defaults.
            DataActivityList = variables._default_sale_customer_activity.ToList();
            DataMediaList = variables._default_sale_customer_activity_mediatype.ToList();
            SaleCustomerList = new List<SaleCustomer>();

            // Users with read permission on allowToChangeDate get the editable date picker;
            // everyone else sees the read-only view.
            bool allowToChangeDate = Functions.IsAccessPermission("allowToChangeDate", PermissionStatus.Read);
            dpAdate.Format = variables._default_date_format;
            dpAdate.IsVisible = allowToChangeDate;
            dpAdateReadOnly.IsVisible = !allowToChangeDate;

            BindingContext = this;
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs on every size allocation. On phones the left panel goes in row 0 and the right
            // in row 1 of column 0; otherwise the two sit side by side in columns 0 and 1 of row
            // 0.
            await Task.Delay(50);
            if (Variables.isPhone)
            {
                this.UpperLayout.Children.Add(this.slLeft, 0, 0);
                this.UpperLayout.Children.Add(this.slRight, 0, 1);
            }
            else
            {
                this.UpperLayout.Children.Add(this.slLeft, 0, 0);
                this.UpperLayout.Children.Add(this.slRight, 1, 0);
            }
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // Taps made while a save is pending are dropped. The finally block clears the flag
            // even when Save throws, and the exception text is shown in an error dialog.
            if (isBusy) return;
            isBusy = true;
            try
            {
                await Save();
            }
            catch (Exception exception)
            {
                await AlertDialog.ShowErrorDialog(exception.Message, null, null);
            }
            finally
            {
                isBusy = false;
            }
        }

        private SaleCustomerActivity GetNewObj()
        {
            // A new Guid and the current time identify the activity, and the current user is the
            // staff member. Guid.Parse throws a FormatException if CustomerId is not a GUID.
            // customer is null when no loaded customer has that id.
            SaleCustomerActivity obj = new SaleCustomerActivity
            {
                aid = Guid.NewGuid(),
                adate = DateTime.Now,
                staffid = Variables.CurrentUser?.userid,
                staffsign = string.Empty,
                atype = string.Empty,
                usedmedia = string.Empty,
                customersign = string.Empty,
                userid = string.Empty,
                customerid = Guid.Parse(CustomerId),
                issent = false,
                sendto = string.Empty,
                customer = SaleCustomerList.Find(s => s.customerid == Guid.Parse(CustomerId)),
            };

            return obj;
        }

        private async Task GetData()
        {
            // The list is refilled in place rather than replaced, so the SaleCustomerList setter
            // and its change notification are not used. AddRange accepts the SaleCustomerSync
            // items because that type is assignable to SaleCustomer.
            SaleCustomerList.Clear();

            List<SaleCustomerSync> data = await DataManager.GetSaleCustomers(false);

            SaleCustomerList.AddRange(data);
        }

        private void SetupValidation()
        {
            // Both rules read page state rather than their argument: the activity type comes from
            // SelectedActivity and the description from the bound activity object.
            ppAtype.Rules.Add(new ValidationRule
            {
                Rule = t => SelectedActivity != null,
                ErrMsg = AppResources.ActionTypeWarning,
            });

            eDescription.Rules.Add(new ValidationRule
            {
                Rule = t => !string.IsNullOrWhiteSpace(SaleCustomerActivity.description),
                ErrMsg = AppResources.DescWarning,
            });
        }

        public async Task Save()
        {
            // The single & makes both validators run, so both warnings can show at once even when
            // the first check fails.
            if (SaleCustomerActivity != null && ppAtype.Validate() & eDescription.Validate())
            {
                // If the clock check returns false, nothing is changed or saved.
                if (await Functions.IsValidSystemDateTimeAndShowAlert())
                {

                    SaleCustomerActivity.userid = Variables.CurrentUser?.userid;
                    SaleCustomerActivity.branchid = Variables.CurrentUser.branchid;
                    // Uses the matched customer record's id when there is one, otherwise the id
                    // parsed from the route.
                    SaleCustomerActivity.customerid = SaleCustomerActivity.customer?.customerid ?? SaleCustomerActivity.customerid;
                    SaleCustomerActivity.usedmedia = SelectedMedia?.id;
                    SaleCustomerActivity.atype = SelectedActivity?.id;
                    SaleCustomerActivity.sendto = sendTo;

                    // Marks the record as unsaved; it is cleared only after the API reports a
                    // positive result.
                    if (!SaleCustomerActivity.dirty)
                        SaleCustomerActivity.dirty = true;
                    // This semaphore is shared through Variables, so the send and store steps run
                    // one at a time with other code that takes it. It is released on both the
                    // normal path and the catch path.
                    await Variables.semaphore.WaitAsync();
                    try
                    {
                        // Only these three media with a non-null recipient trigger a send. Phone
                        // is handled like sms: it gets the SMS confirmation text and goes through
                        // the SMS service.
                        if ((SaleCustomerActivity.usedmedia == "email" || SaleCustomerActivity.usedmedia == "phone" || SaleCustomerActivity.usedmedia == "sms") && SaleCustomerActivity.sendto != null)
                        {
                            if (await AlertDialog.ShowConfirmationDialog(SaleCustomerActivity.usedmedia == "email" ? AppResources.EmailConfirmation : AppResources.SmsConfirmation))
                            {
                                ResponseData responseData = null;
                                if (SaleCustomerActivity.usedmedia == "email")
                                {
                                    // The email uses the app name as subject and the activity
                                    // description as body.
                                    Models.EmailRequest emailRequest = new Models.EmailRequest
                                    {
                                        Subject = Variables.AppName,
                                        Body = SaleCustomerActivity.description,
                                        ToAddress = SaleCustomerActivity.sendto
                                    };
                                    responseData = await email.SendEmailAsync(emailRequest);
                                }
                                else
                                {
                                    // The SMS carries the description as content, sent to the
                                    // single recipient number, with the app id as reference.
                                    SendMessageInfo messageInfo = new SendMessageInfo
                                    {
                                        Content = SaleCustomerActivity.description,
                                        PhoneNos = new[] { SaleCustomerActivity.sendto },
                                        Ref = Variables.AppId
                                    };
                                    responseData = await Sms.SendEmailAsync(messageInfo);
                                }


                                // Any non-null response counts as sent. If the user declines or no
                                // response comes back, issent stays false and the activity is
                                // still stored.
                                if (responseData != null)
                                    SaleCustomerActivity.issent = true;
                            }
                        }


                        // A result above zero means success. The page then hides Save and disables
                        // the form so the same activity cannot be stored twice. It also flags the
                        // customer activity list for refresh.
                        if (await APIAccess.sale_customer_activity.Save(SaleCustomerActivity) > 0)
                        {
                            SaleCustomerActivity.dirty = false;

                            IsVisibleSave = false;
                            UpperLayout.IsEnabled = false;
                            ShouldRefresh.IsShouldRefreshCustomerActivity = true;
                            DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
                        }
                        else
                        {
                            DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);
                        }
                        Variables.semaphore.Release();
                    }
                    catch (Exception ex)
                    {
                        await AlertDialog.ShowErrorDialog(ex.Message, null, null);
                        Variables.semaphore.Release();
                    }
                }
            }
        }

        private void ppUsedMedia_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Null event args are ignored.
            if (e == null)
                return;

            if (e.SelectedItem is IDAndNameString idAndNameString)
            {
                // Other media leave sendTo as it was. For example, switching from sms to email
                // replaces the mobile number with the email address, but switching to any other id
                // keeps the old recipient. Save sends only for phone, sms and email.
                switch (idAndNameString.id)
                {
                    case "phone":
                    case "sms":
                        sendTo = SaleCustomerActivity.customer?.mobile;
                        break;
                    case "email":
                        sendTo = SaleCustomerActivity.customer?.email;
                        break;
                }
            }
        }
    }
}
