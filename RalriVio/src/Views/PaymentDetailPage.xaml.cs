/*
 * Shows a popup where one payment against a sale voucher is entered, and turns that payment into a
 * cash-receive record on the voucher. The constructor stores the payment, voucher and lists and
 * binds the page to itself. OnAppearing then loads the default account and the currency's decimal
 * places, sets labels and options by voucher type ("s" and "t" take receipts, "r" takes refunds),
 * adds validation rules and focuses the receive entry. Visibility and enable flags are recomputed
 * from Payment, the checked payment option and user permissions.
 * CheckValidationAndAssignRequirementsForVoucher works on a clone of Voucher and replaces Voucher
 * only after every check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using RalriVio.Models;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Resources;
using RalriVio.Services;
using PermissionStatus = RalriVio.Models.PermissionStatus;
using Model;
using Microsoft.AspNetCore.SignalR.Client;

namespace RalriVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentDetailPage : PopupPage
    {
		#region Private Set
		/// <summary>
		/// Decimal places of the voucher currency, set in GetRequiredData and used by every
		/// Math.Round on this page; it stays 0 if the currency is not found, so amounts then round
		/// to whole units.
		/// </summary>
		int Voucher_CurrDecplace;
		#endregion

		#region Public Set

		public Action<SaleVoucherSync, string> ActionSave;

		public SaleVoucherPayment Payment { get; set; }

		public SaleVoucherSync Voucher { get; set; }

		List<SmartPay> SmartPays { get; set; }
		SmartPay SmartPay { get; set; }

		List<Account> accounts;
		public List<Account> Accounts
		{
			get { return accounts; }
			set
			{
				accounts = value;
				OnPropertyChanged();
			}
		}

		List<DiscountOnPayment> discountOnPayments;
		public List<DiscountOnPayment> DiscountOnPayments
		{
			get { return discountOnPayments; }
			set
			{
				discountOnPayments = value;
				OnPropertyChanged();
			}
		}

		List<SaleVoucherSync> allSaleVoucherList;
		public List<SaleVoucherSync> AllSaleVoucherList
		{
			get { return allSaleVoucherList; }
			set
			{
				allSaleVoucherList = value;
				OnPropertyChanged();
			}
		}

		List<CreditVoucher> creditVouchers;
		public List<CreditVoucher> CreditVouchers
		{
			get
			{
				return creditVouchers;
			}
			set
			{
				creditVouchers = value;
				OnPropertyChanged();
			}
		}

		List<SaleVoucherCashReceive> saleVoucherCashReceiveList;
		public List<SaleVoucherCashReceive> SaleVoucherCashReceiveList
		{
			get { return saleVoucherCashReceiveList; }
			set
			{
				saleVoucherCashReceiveList = value;
				OnPropertyChanged();
			}
		}

		SaleCashReceive saleCashReceive;
		public SaleCashReceive SaleCashReceive
		{
			get { return saleCashReceive; }
			set
			{
				saleCashReceive = value;
				OnPropertyChanged();
			}
		}

		Account selectedAccount;
		public Account SelectedAccount
		{
			get { return selectedAccount; }
			set
			{
				selectedAccount = value;
				OnPropertyChanged();
			}
		}

		decimal currentBalance;
		public decimal CurrentBalance
		{
			get { return currentBalance; }
			set
			{
				currentBalance = value;
				OnPropertyChanged();
			}
		}

		bool isPaid;
		public bool IsPaid
		{
			get
			{
				return isPaid;
			}
			set
			{
				isPaid = value;
				OnPropertyChanged();
			}
		}

		bool isVisibleCheckedImage = true;
		public bool IsVisibleCheckedImage 
		{
			get { return isVisibleCheckedImage; }
			set
			{
				isVisibleCheckedImage = value;
				OnPropertyChanged();
			}
		}

		bool isReadOnlyReceive;
		public bool IsReadOnlyReceive 
		{
			get { return isReadOnlyReceive; }
			set
			{
				isReadOnlyReceive = value;
				OnPropertyChanged();
			}
		}

		bool isVisibleGroup;
		public bool IsVisibleGroup
		{
			get { return isVisibleGroup; }
			set
			{
				isVisibleGroup = value;
				OnPropertyChanged();
			}
		}

		bool isVisibleAmountSection;
		public bool IsVisibleAmountSection
		{
			get { return isVisibleAmountSection; }
			set
			{
				isVisibleAmountSection = value;
				OnPropertyChanged();
			}
		}

		bool isVisibleDiscount;
		public bool IsVisibleDiscount
		{
			get { return isVisibleDiscount; }
			set
			{
				isVisibleDiscount = value;
				OnPropertyChanged();
			}
		}

		bool isVisibleTabletLabel;
		public bool IsVisibleTabletLabel
		{
			get { return isVisibleTabletLabel; }
			set
			{
				isVisibleTabletLabel = value;
				OnPropertyChanged();
			}
		}

		bool isVisibleMobileLabel;
		public bool IsVisibleMobileLabel
		{
			get { return isVisibleMobileLabel; }
			set
			{
				isVisibleMobileLabel = value;
				OnPropertyChanged();
			}
		}

		bool isEnableSaveBtn;
		public bool IsEnableSaveBtn
		{
			get
			{
				return isEnableSaveBtn;
			}
			set
			{
				isEnableSaveBtn = value;
				OnPropertyChanged();
			}
		}

		string decFormat;
		public string DecFormat
		{
			get { return decFormat; }
			set
			{
				decFormat = value;
				OnPropertyChanged();
			}
		}
		#endregion

		#region Private Member
		readonly ColumnDefinition cold = new ColumnDefinition();
		readonly ColumnDefinition voucold = new ColumnDefinition();
		readonly RowDefinition rowd = new RowDefinition() { Height = 40 };
		readonly RowDefinition rowd_date = new RowDefinition() { Height = 40 };
		/// <summary>
		/// Starts true in the constructor and afterwards follows customPayment.IsChecked.
		/// </summary>
		bool IsManualDiscount;
		bool IsTapped, IsTappedContinue;
		bool IsNewVoucher;
		bool IsOpenedCreditVouchersPopup;
		#endregion

		/// <summary>
		/// A null payment or voucher is replaced by an empty object, so later member access on
		/// Payment and Voucher does not hit null.
		/// </summary>
		public PaymentDetailPage(SaleVoucherPayment payment, SaleVoucherSync voucher, List<Account> accounts, List<DiscountOnPayment> discountOnPayments, bool isNewVoucher)
		{
			InitializeComponent();
			CloseWhenBackgroundIsClicked = false;

			IsManualDiscount = true;
			Payment = payment ?? new SaleVoucherPayment();
			Voucher = voucher ?? new SaleVoucherSync();
			IsNewVoucher = isNewVoucher;

			Accounts = accounts;

			DiscountOnPayments = new List<DiscountOnPayment>();
			// Keeps only active discounts, ordered by withinday from smallest to largest.
			DiscountOnPayments.AddRange(discountOnPayments.FindAll(d => d.active)?.OrderBy(dp => dp.withinday));

			DecFormat = Functions.GetDecFormat(Voucher.currid);

			CreditVouchers = new List<CreditVoucher>();
			AllSaleVoucherList = new List<SaleVoucherSync>();
			SaleVoucherCashReceiveList = new List<SaleVoucherCashReceive>();

			// The page is its own binding source, which is why every bindable property setter
			// raises OnPropertyChanged.
			BindingContext = this;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Must finish first: InitializeData and CheckEnableSaveBtn read SelectedAccount, and
			// later rounding uses Voucher_CurrDecplace.
			await GetRequiredData();

			// InitializeData is async void and is not awaited, so SetValidation and the focus call
			// run while it may still be waiting on the server-connection check.
			InitializeData();

			SetValidation();

			// A locked voucher gets no keyboard focus on the receive entry.
			if (!Voucher.@lock)
				eReceive.Focus();
		}

		protected override async void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			await System.Threading.Tasks.Task.Delay(50);

			// On a phone, cold collapses to zero width and voucold takes all the space, rowd sizes
			// to content and rowd_date is hidden; a tablet gets the reverse, and the tablet and
			// mobile label flags switch with it.
			if (Variables.isPhone)
			{
				cold.Width = 0;
				voucold.Width = new GridLength(1, GridUnitType.Star);
				rowd.Height = GridLength.Auto;
				rowd_date.Height = 0;
				IsVisibleTabletLabel = false;
				IsVisibleMobileLabel = true;
			}
			else
			{
				cold.Width = new GridLength(1, GridUnitType.Star);
				voucold.Width = 0;
				rowd.Height = 0;
				rowd_date.Height = GridLength.Auto;
				IsVisibleTabletLabel = true;
				IsVisibleMobileLabel = false;
			}
		}

		/// <summary>
		/// Loads the user's default account, if one is set, and the currency decimal places.
		/// </summary>
		async Task GetRequiredData()
		{
			if (Variables.CurrentUser.default_accid != null)
			{
				SelectedAccount = await ObjectDataManager.GetAccount((Guid)Variables.CurrentUser.default_accid);
				if (SelectedAccount != null)
				{
					if (Accounts != null && Accounts.Count > 0)
					{
						// The default account is put first in a non-empty list when the list does
						// not already contain it; with a null or empty list the account picker is
						// disabled, leaving the default account as the only choice.
						if (!Accounts.Contains(SelectedAccount))
							Accounts.Insert(0, SelectedAccount);
					}
					else
						ppAccount.IsEnable = false;
				}
			}

			Currency currency = await ObjectDataManager.GetCurrency(Voucher.currid);
			Voucher_CurrDecplace = currency?.dec_place ?? 0;			
		}

		void SetValidation()
		{
			// The rule lambdas read Payment and Voucher when Validate runs, not when they are
			// added. The discount rule fails once total minus everything received, discounted and
			// given as change drops below zero. For example, total 100, totalreceived 60 and
			// discount_amount 50 gives -10 and fails.
			neDiscountAmount.Rules.Add(new ValidationRule
			{
				Rule = r => Voucher.total - Payment.totalreceived - Payment.totaldiscount - Payment.change_given - Payment.discount_amount >= 0,
				ErrMsg = AppResources.PaymentDiscountWarning + " -" 
				+ string.Format(Options.options.DcDecFormat, Variables.CurrentUser.userLevel?.sale_adjustment) + " " 
				+ AppResources.AdjustmentWarning1 + " " + string.Format(Options.options.DcDecFormat, Variables.CurrentUser.userLevel?.sale_adjustment) + " "
				+ AppResources.AdjustmentWarning2
			});

			eReceive.Rules.Add(new ValidationRule
			{
				Rule = r => Payment.receive >= 0,
				ErrMsg = AppResources.VoucherReceiveWarning
			});
		}

		/// <summary>
		/// Save is allowed only for an unlocked voucher with no bad-debt date and a selected
		/// account, and only when the user holds Create permission for a new voucher or Update
		/// permission for an existing one.
		/// </summary>
		void CheckEnableSaveBtn()
		{
			IsEnableSaveBtn = !Voucher.@lock && !Voucher.baddebt_date.HasValue && SelectedAccount != null
				&& SaleManager.IsAccessSVPermission(Voucher.invtype, Voucher.invdate, IsNewVoucher ? PermissionStatus.Create : PermissionStatus.Update);
		}

		void UpdateUIElementByPaymentAndPermission()
		{
			// LABEL CHANGE
			if (Payment.balance < 0 && !IsPaid)
				lblChange.IsVisible = true;
			else
				lblChange.IsVisible = false;

			// The discount amount can be typed only while the percent is zero, because a percent
			// overwrites discount_amount in CalcBalanceByDiscountPercent.
			neDiscountAmount.IsEnabled = Functions.IsAccessPermission("allowToChangeSaleDiscount", PermissionStatus.Access, null) && !IsPaid 
				&& Payment.discount_percent == 0;
			neDiscountPercent.IsReadOnly = !Functions.IsAccessPermission("allowToChangeSaleDiscount", PermissionStatus.Access, null) && IsPaid;
			gMainLayout.IsEnabled = !Voucher.@lock && !Voucher.baddebt_date.HasValue && SaleManager.IsAccessSVPermission(Voucher.invtype, Voucher.invdate, IsNewVoucher ? PermissionStatus.Create : PermissionStatus.Update);
			slDiscount.IsEnabled = Functions.IsAccessPermission("allowToChangeSaleDiscount", PermissionStatus.Access, null);
		}

		/// <summary>
		/// The offset option hides the amount and discount sections and shows Continue in place of
		/// Save. Full payment makes the receive entry read-only. Type "t" never shows Save and
		/// Print.
		/// </summary>
		void UpdateUIElementBySelectedPayType()
		{
			IsVisibleAmountSection = Payment.receivable > 0 && !offsetPayment.IsChecked;
			IsVisibleDiscount = (Voucher.invtype == "s" || Voucher.invtype == "t") && Payment.receivable > 0 && !offsetPayment.IsChecked;
			IsManualDiscount = IsVisibleCheckedImage = customPayment.IsChecked;
			eReceive.IsReadOnly = rdFullPayment.IsChecked;
			btnContinue.IsVisible = offsetPayment.IsChecked;
			btnSave.IsVisible = rdFullPayment.IsChecked || (customPayment.IsChecked);
			btnSavePrint.IsVisible = (rdFullPayment.IsChecked || customPayment.IsChecked) && Voucher.invtype != "t";
		}

		async void InitializeData()
		{
			if (Voucher.invtype == "s")
				InitializeSmartPayObj();

			if (Voucher.invtype == "s" || Voucher.invtype == "t")
			{
				lblTotalReceived.Text = AppResources.TotalReceived;
				lblRecRef.Text = AppResources.Receivable;
				lblCashRecRefAmt.Text = AppResources.Receive;
				slReceivable.IsVisible = Payment.receivable > 0;
			}
			else if (Voucher.invtype == "r")
			{
				lblTotalReceived.Text = AppResources.TotalRefundOffset;
				lblRecRef.Text = AppResources.Refundable;
				lblCashRecRefAmt.Text = AppResources.RefundAmount;
			}

			// Type "t" is fixed to full payment with both choices disabled, while "s" and "r"
			// start on custom payment.
			if (Voucher.invtype == "t")
			{
				rdFullPayment.IsEnabled = customPayment.IsEnabled = false;
				rdFullPayment.IsChecked = true;
			}
			else if (Voucher.invtype == "s" || Voucher.invtype == "r")
			{
				customPayment.IsChecked = true;
			}

			if (Payment.totalreceived > 0 || Payment.totaldiscount > 0)
				slTotalReceived.IsVisible = true;
			else
				slTotalReceived.IsVisible = false;

			// The offset option is offered only for refunds ("r"), and only when the server can be
			// reached.
			offsetPayment.IsVisible = Voucher.invtype == "r" && await Functions.IsConnectedWithServer(null);

			IsVisibleGroup = Payment.receivable > 0;
			IsVisibleAmountSection = Payment.receivable > 0 && !offsetPayment.IsChecked;
			IsVisibleDiscount = (Voucher.invtype == "s" || Voucher.invtype == "t") && Payment.receivable > 0 && !offsetPayment.IsChecked;
			// The voucher counts as paid when nothing is left receivable.
			IsPaid = Payment.receivable == 0 || (Voucher.@lock && Payment.receivable == 0);

			UpdateUIElementBySelectedPayType();
			UpdateUIElementByPaymentAndPermission();
			CheckEnableSaveBtn();
		}

		async Task<bool> CheckValidationAndAssignRequirementsForVoucher()
		{
			// Stops with false when the discount rule or the account-currency check fails.
			if (!neDiscountAmount.Validate() || !await IsValidAccountCurrency())
				return false;

			// With no cash-receive list, or with nothing received and no discount, no record is
			// added: the popups close and the caller gets true.
			if (Voucher.sale_vouchers_cashreceives == null || Payment.receive == 0 && Payment.discount_amount == 0)
			{
				if (PopupNavigation.Instance.PopupStack.Count > 0)
					await PopupNavigation.Instance.PopAllAsync();

				return true;
			}

			// Changes go to a clone, so any failed check below leaves Voucher as it was.
			SaleVoucherSync temp_voucher = Functions.CloneObj(Voucher);
			// The next detail number is one above the highest existing one; for example, existing
			// numbers 1 and 3 give 4, and an empty list gives 1.
			int detailno = temp_voucher.sale_vouchers_cashreceives.Any() ? temp_voucher.sale_vouchers_cashreceives.Max(v => v.detailno) + 1 : 1;

			SaleVoucherCashReceive cashReceive = new SaleVoucherCashReceive
			{
				cash_receive_id = offsetPayment.IsChecked ? SaleCashReceive?.cash_receive_id : null,
				currid = Voucher.currid,
				change_given = Math.Round(Payment.balance < 0 ? Math.Abs(Payment.balance) : 0, Voucher_CurrDecplace, MidpointRounding.AwayFromZero),
				date = offsetPayment.IsChecked ? Voucher.invdate : DateTime.Now,
				detailno = detailno,
				discount = Payment.discount_amount,
				receive = Math.Round(Payment.receive, Voucher_CurrDecplace, MidpointRounding.AwayFromZero),
				voucherid = temp_voucher.voucherid,
				accid = SelectedAccount?.accid
			};
			cashReceive.curr_rate = Functions.GetCurrencyRate(cashReceive.currid);
			temp_voucher.sale_vouchers_cashreceives = temp_voucher.sale_vouchers_cashreceives.Add(cashReceive);
			// Recalculates the clone's totals with the new record in place before it goes through
			// the credit, product-code/expiry and exchange-return checks, in that order.
			SaleManager.CalculateVoucher(temp_voucher, Voucher_CurrDecplace);

			if (!await SaleManager.IsValidSaleVoucherCredit(temp_voucher))
				return false;

			if (!await SaleManager.IsValidDetailProductCodesAndExpire(temp_voucher))
				return false;

			if (!await SaleManager.IsValidExchangeReturnVoucher(temp_voucher))
				return false;

			Voucher = Functions.CloneObj(temp_voucher);

			// Every popup is closed except on the offset path, which stays open.
			if (!offsetPayment.IsChecked && PopupNavigation.Instance.PopupStack.Count > 0)
				await PopupNavigation.Instance.PopAllAsync();

			return true;
		}

		/// <summary>
		/// Sends an SMS only when the customer has a phone number and a customer id and SMS
		/// permission is granted. The phone field is split on commas, and only numbers that pass
		/// IsValidPhNo are used; if none pass, a toast is shown instead.
		/// </summary>
		async void SendSmsToCustomer()
		{
			if (Voucher.sale_customer != null && !string.IsNullOrWhiteSpace(Voucher.sale_customer.phone))
			{
				if (Voucher.customerid != null)
				{
					if (await Functions.RequestPermission<Permissions.Sms>())
					{
						string[] PhNos = Regex.Split(Voucher.sale_customer.phone, ",");
						List<string> NewPhNo = new List<string>();
						foreach (string phoneNo in PhNos)
						{
							if (IsValidPhNo(phoneNo))
								NewPhNo.Add(phoneNo);
						}

						if (NewPhNo.Count > 0)
						{
							string[] numbers = NewPhNo.ToArray();
							string number = string.Join(", ", numbers);
							// The date uses the invariant short format, so the message text is the
							// same on any device culture.
							string date = Voucher.invdate.ToString("d", CultureInfo.InvariantCulture);
							string total = string.Format(Options.options.SpDecFormat, Voucher.total);
							string msgStr = Variables.Branch.bname + "\nVoucher No. : " + Voucher.voucherid.ToString()
								+ "\nDate : " + date + "\nTotal : " + total;
							Functions.SendSms(number, msgStr);
						}
						else
							DependencyService.Get<IToast>().LongAlert(AppResources.InValidPhone);
					}
				}
			}
		}

		/// <summary>
		/// Strips spaces, then accepts an optional plus, up to two digits, an optional hyphen and
		/// any further digits.
		/// </summary>
		private static bool IsValidPhNo(string number)
		{
			number = Regex.Replace(number, " ", string.Empty);
			return Regex.IsMatch(number, @"^\+?\d{0,2}\-?[0-9]*$");
		}

		#region Calculation Manual Discount

		/// <summary>
		/// Subtracts everything already received, the current receive, both discounts and the
		/// change given from the total, then clamps at zero and rounds. For example, total 100,
		/// totalreceived 30, receive 0 and a discount of 10 gives 60.
		/// </summary>
		decimal CalculateReceivable(decimal current_discount_amount)
		{
			decimal receivable = Voucher.total - (Payment.totalreceived + Payment.receive);
			receivable -= (Payment.totaldiscount + current_discount_amount);
			receivable -= Payment.change_given;

			if (receivable < 0)
				return 0;
			else
				return Math.Round(receivable, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Unlike CalculateReceivable, this leaves out change_given and does not clamp, so
		/// overpayment shows as a negative balance; for example, total 100 and receive 120 gives
		/// -20.
		/// </summary>
		decimal CalculateBalance()
		{
			return Math.Round(Voucher.total - (Payment.totalreceived + Payment.receive) - (Payment.totaldiscount + Payment.discount_amount), Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
		}
		void CalcBalanceByDiscountPercent()
		{
			// Receive is cleared first so the percent applies to what is owed before this payment.
			// For example, total 200, totalreceived 50 and 10% gives 15 off 150, so receivable
			// becomes 135; with full payment, receive is 135 and the balance is 0. At zero percent
			// only receive and discount_amount are reset.
			Payment.receive = 0;
			decimal discountAmount = Payment.discount_percent * CalculateReceivable(0) / 100;
			Payment.discount_amount = Math.Round(discountAmount, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
			if (Payment.discount_percent > 0)
			{
				Payment.receivable = CalculateReceivable(Payment.discount_amount);
				if (rdFullPayment.IsChecked)
					Payment.receive = Payment.receivable;
				Payment.balance = CalculateBalance();
				UpdateUIElementByPaymentAndPermission();
			}
		}

		#endregion
	}
}
