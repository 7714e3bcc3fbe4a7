/*
 * Builds a Xamarin.Forms Shell page that takes a customer, a currency, two date strings and a type
 * as Shell query parameters. It exposes observable lists as public properties and builds parts of
 * its layout in code. The constructor creates every list, wires the refresh command and a
 * back-button command, and makes the page its own binding context, so bindings resolve against the
 * properties below. Refreshing goes through ExecuteLoadItemsCommand, which lets only one GetData
 * call run at a time. The voucher header grid reuses page-level ColumnDefinition fields, and its
 * labels take their visibility from flags on the page.
 */
using AzureBlobHelper;
using RalriVio.Globals;
using Model;
using static Model.report;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Helpers;
using Plugin.Media;
using RalriVio.Models;
using RalriVio.Services;
using System.Net.Http;
using System.IO;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using Grid = Xamarin.Forms.Grid;
using Frame = Xamarin.Forms.Frame;
using System.Net.NetworkInformation;
using Plugin.Messaging;

namespace RalriVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[QueryProperty(nameof(CustomerId), nameof(CustomerId))]
	[QueryProperty(nameof(CurrencyId), nameof(CurrencyId))]
	[QueryProperty(nameof(SelectedsDate), nameof(SelectedsDate))]
	[QueryProperty(nameof(SelectedeDate), nameof(SelectedeDate))]
	[QueryProperty(nameof(Type), nameof(Type))]
	public partial class SaleCustomerDashboardDetailPage : ContentPage
	{
		RowDefinition daterow = new RowDefinition();
		RowDefinition rowd = new RowDefinition();
		/// <summary>
		/// Starts at height zero, so any row that uses it takes no space until its Height is
		/// changed.
		/// </summary>
		RowDefinition overdue_rowd = new RowDefinition() { Height = 0 };
		RowDefinition item_rowd = new RowDefinition();
		RowDefinition barcode_rowd = new RowDefinition();
		CollectionView collectionView;
		CollectionView creditnotedetail_collectionView;
		List<SaleVoucherSync> AllSaleVoucherList;
		/// <summary>
		/// No width is set here, so each column keeps the default star width until a Width is
		/// assigned to the field.
		/// </summary>
		ColumnDefinition nocold = new ColumnDefinition();
		ColumnDefinition cus_cold = new ColumnDefinition();
		ColumnDefinition amt_cold = new ColumnDefinition();
		ColumnDefinition bal_cold = new ColumnDefinition();
		ColumnDefinition cn_vnocold = new ColumnDefinition();
		ColumnDefinition cn_multicold = new ColumnDefinition();
		ColumnDefinition ld_multicold_tablet = new ColumnDefinition();
		ColumnDefinition ld_multicold_mobile = new ColumnDefinition();
		bool IsTappedListRow { get; set; }
		bool IsTappedCreditnoteListRow { get; set; }
		bool IsTappedCreditnoteDetailListRow { get; set; }
		bool IsTappedLedgerListRow { get; set; }
		bool IsTappedQuestionMark { get; set; }

		public Command LoadItemsCommand { get; set; }

		Dictionary<Guid, ItemSync> Item_Dict { get; set; }
		ColumnDefinition cold = new ColumnDefinition();
		ColumnDefinition datecold = new ColumnDefinition();
		ColumnDefinition multi_cold = new ColumnDefinition();


		string customerid;
		string currencyId;
		string selectedeDate;
		string selectedsDate;
		string type;
		string customerName;
		string currencyName;
		double listHeight;
		decimal count;
		bool isRefreshing;
		bool isNotFirstTime;
		StockRemainingType SelectedStockRemainingType { get; set; }

		#region Properties
		public string CustomerId
		{
			get { return customerid; }
			set
			{
				// Shell query values arrive URL-encoded, so the value is unescaped before it is
				// stored. For example, "A%20B" is stored as "A B", and a null value becomes an
				// empty string.
				customerid = value != null ? Uri.UnescapeDataString(value) : string.Empty;
				// With no argument, OnPropertyChanged raises the change for this property through
				// the caller member name, so bindings to CustomerId refresh.
				OnPropertyChanged();
			}
		}
		public string CurrencyId
		{
			get { return currencyId; }
			set
			{
				currencyId = value != null ? Uri.UnescapeDataString(value) : string.Empty;
				OnPropertyChanged();
			}
		}
		public string SelectedeDate
		{
			get { return selectedeDate; }
			set
			{
				selectedeDate = value != null ? Uri.UnescapeDataString(value) : string.Empty;
				OnPropertyChanged();
			}
		}
		public string SelectedsDate
		{
			get { return selectedsDate; }
			set
			{
				selectedsDate = value != null ? Uri.UnescapeDataString(value) : string.Empty;
				OnPropertyChanged();
			}
		}
		public string Type
		{
			get { return type; }
			set
			{
				type = value != null ? Uri.UnescapeDataString(value) : string.Empty;
				OnPropertyChanged();
			}
		}
		public string CustomerName
		{
			get { return customerName; }
			set
			{
				// Unlike the query-bound properties above, this value is stored as given, with no
				// unescaping and no null-to-empty conversion.
				customerName = value;
				this.OnPropertyChanged();
			}
		}
		public string CurrencyName
		{
			get { return currencyName; }
			set
			{
				currencyName = value;
				this.OnPropertyChanged();
			}
		}
		public double ListHeight
		{
			get => listHeight;
			set
			{
				listHeight = value;
				OnPropertyChanged();
			}
		}
		public decimal Count
		{
			get => count;
			set
			{
				count = value;
				OnPropertyChanged();
			}
		}
		public bool IsRefreshing
		{
			get => isRefreshing;
			set
			{
				isRefreshing = value;
				OnPropertyChanged();
			}
		}
		public bool IsNotFirstTime
		{
			get => isNotFirstTime;
			set
			{
				isNotFirstTime = value;
				OnPropertyChanged();
			}
		}

		bool showQuestionMark;
		public bool ShowQuestionMark
		{
			get { return showQuestionMark; }
			set
			{
				showQuestionMark = value;
				this.OnPropertyChanged();

			}
		}

		bool isVisibleTabletLabel;
		public bool IsVisibleTabletLabel
		{
			get { return isVisibleTabletLabel; }
			set
			{
				isVisibleTabletLabel = value;
				this.OnPropertyChanged();

			}
		}

		bool isVisibleMobileLabel;
		public bool IsVisibleMobileLabel
		{
			get { return isVisibleMobileLabel; }
			set
			{
				isVisibleMobileLabel = value;
				this.OnPropertyChanged();

			}
		}

		bool isVisibleCustomerLabel;
		public bool IsVisibleCustomerLabel
		{
			get { return isVisibleCustomerLabel; }
			set
			{
				isVisibleCustomerLabel = value;
				this.OnPropertyChanged();

			}
		}

		bool isVisibleAmtLabel;
		public bool IsVisibleAmtLabel
		{
			get { return isVisibleAmtLabel; }
			set
			{
				isVisibleAmtLabel = value;
				this.OnPropertyChanged();

			}
		}

		bool isVisibleBalanceLabel;
		public bool IsVisibleBalanceLabel
		{
			get { return isVisibleBalanceLabel; }
			set
			{
				isVisibleBalanceLabel = value;
				this.OnPropertyChanged();

			}
		}

		CreditNote selectedCreditNote;
		public CreditNote SelectedCreditNote
		{
			get { return selectedCreditNote; }
			set
			{
				selectedCreditNote = value;
				this.OnPropertyChanged();
			}
		}
		SaleVoucherCashReceive saleVoucherCashReceive;
		public SaleVoucherCashReceive SaleVoucherCashReceive
		{
			get { return saleVoucherCashReceive; }
			set
			{
				saleVoucherCashReceive = value;
				this.OnPropertyChanged();
			}
		}
		public ObservableRangeCollection<VoucherViewGroupByCurrency> SaleVoucherList { get; set; }
		public ObservableRangeCollection<CreditNote> CreditNoteList { get; set; }
		public ObservableRangeCollection<CreditNoteDetailGroupBy> CreditNoteDetailGroupByList { get; set; }
		public ObservableRangeCollection<Warranty> WarrantyList { get; set; }
		public ObservableRangeCollection<SaleCustomerActivity> SaleCustomerActivityList { get; set; }
		public ObservableRangeCollection<customer_ledger> LedgerList { get; set; }

		public ObservableRangeCollection<sale_consign_ledger> SaleConsignLedgerList { get; set; }
		public ObservableRangeCollection<ItemBalanceRemaining> AllDeliveryItemBalanceList { get; set; }
		public ObservableRangeCollection<ItemBalanceRemaining> DeliveryItemBalanceList { get; set; }
		#endregion
		List<ItemSync> itemList;
		public List<ItemSync> ItemList { get => itemList; set { itemList = value; OnPropertyChanged(); } }
		List<Promotion> promotionList;
		public List<Promotion> PromtoionList { get => promotionList; set { promotionList = value; OnPropertyChanged(); } }
		public SaleCustomerDashboardDetailPage()
		{
			// All lists are created before BindingContext is set, so no binding sees a null
			// collection when the page becomes its own context.
			InitializeComponent();
			AllSaleVoucherList = new List<SaleVoucherSync>();
			ItemList = new List<ItemSync>();
			PromtoionList = new List<Promotion>();
			SaleVoucherList = new ObservableRangeCollection<VoucherViewGroupByCurrency>();
			CreditNoteList = new ObservableRangeCollection<CreditNote>();
			CreditNoteDetailGroupByList = new ObservableRangeCollection<CreditNoteDetailGroupBy>();
			WarrantyList = new ObservableRangeCollection<Warranty>();
			SaleCustomerActivityList = new ObservableRangeCollection<SaleCustomerActivity>();
			LedgerList = new ObservableRangeCollection<customer_ledger>();
			SaleConsignLedgerList = new ObservableRangeCollection<sale_consign_ledger>();
			AllDeliveryItemBalanceList = new ObservableRangeCollection<ItemBalanceRemaining>();
			DeliveryItemBalanceList = new ObservableRangeCollection<ItemBalanceRemaining>();
			
			Item_Dict = new Dictionary<Guid, ItemSync>();

			// The command runs an async lambda, so Execute returns at the first await and does not
			// wait for the load to finish.
			LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
			// Setting Command replaces Shell's default back navigation. The back button instead
			// passes this page's type to Functions.RemovePageFromNavigationStack.
			Shell.SetBackButtonBehavior(this, new BackButtonBehavior { Command = new Command(() => { Functions.RemovePageFromNavigationStack(typeof(SaleCustomerDashboardDetailPage)); }) });
			BindingContext = this;
		}

		async Task ExecuteLoadItemsCommand()
		{
			// Blocks overlapping loads: a call made while IsRefreshing is true returns at once, so
			// a second pull during an awaited GetData does nothing.
			if (IsRefreshing)
				return;

			IsRefreshing = true;

			// Any exception from GetData is caught and not rethrown, so the command itself never
			// faults.
			try
			{
				await GetData();
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs on both the success and the exception path, so IsRefreshing never stays
				// true and the next refresh can start.
				IsRefreshing = false;
			}
		}

		/// <summary>
		/// Builds the header row that sits above the voucher list. It places five labels in a
		/// one-row grid, then wraps the grid in a styled frame and an outer stack layout.
		/// </summary>
		private StackLayout InitializeVoucherHeader()
		{
			Label lblChain6 = new Label
			{
				Text = RalriVio.Resources.AppResources.Voucher
			};
			#region Artboard: iOS/Android
			// The style is read by key from application resources, and the ResourceDictionary
			// indexer throws if the key is missing.
			lblChain6.Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"];
			#endregion
			lblChain6.HorizontalTextAlignment = TextAlignment.Start;

			// This binding replaces the Text set above once the context supplies currid. If currid
			// is "USD", the label shows the Voucher resource text followed by "(USD)". It has no
			// Source, so it resolves against the label's inherited binding context.
			lblChain6.SetBinding(Label.TextProperty, "currid", stringFormat: RalriVio.Resources.AppResources.Voucher + "({0})");

			Label lblChain7 = new Label
			{
				Text = RalriVio.Resources.AppResources.Customer
			};
			#region Artboard: iOS/Android
			lblChain7.Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"];
			#endregion
			lblChain7.HorizontalTextAlignment = TextAlignment.Start;
			// Source is the collectionView field, so the path reaches the flag through that view's
			// BindingContext. The label is visible only while IsVisibleCustomerLabel is true.
			lblChain7.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "BindingContext.IsVisibleCustomerLabel", Source = collectionView });

			Label lblChain9 = new Label
			{
				Text = RalriVio.Resources.AppResources.Amount
			};
			#region Artboard: iOS/Android
			lblChain9.Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"];
			#endregion
			lblChain9.HorizontalTextAlignment = TextAlignment.End;
			lblChain9.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "BindingContext.IsVisibleAmtLabel", Source = collectionView });

			Label lblChain10 = new Label
			{
				Text = RalriVio.Resources.AppResources.Payment
			};

			#region Artboard: iOS/Android
			lblChain10.Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"];
			#endregion
			lblChain10.HorizontalTextAlignment = TextAlignment.End;
			// The payment column has no flag of its own; it follows IsVisibleTabletLabel.
			lblChain10.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "BindingContext.IsVisibleTabletLabel", Source = collectionView });

			Label lblChain8 = new Label
			{
				Text = RalriVio.Resources.AppResources.Balance
			};
			#region Artboard: iOS/Android
			lblChain8.Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"];
			#endregion
			lblChain8.HorizontalTextAlignment = TextAlignment.End;
			lblChain8.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "BindingContext.IsVisibleBalanceLabel", Source = collectionView });

			// ColumnSpacing of 5 separates the five columns, and the bottom padding of 5 is
			// smaller than the other sides.
			Grid chainHeader = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 5,
				Padding = new Thickness(10, 10, 10, 5)
			};
			chainHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The grid uses the shared ColumnDefinition fields rather than new ones, so a width
			// assigned to nocold, cus_cold, amt_cold, cold or bal_cold resizes these columns. The
			// order of these calls fixes the column indexes 0 to 4 used below.
			chainHeader.ColumnDefinitions.Add(nocold);
			chainHeader.ColumnDefinitions.Add(cus_cold);
			chainHeader.ColumnDefinitions.Add(amt_cold);
			chainHeader.ColumnDefinitions.Add(cold);
			chainHeader.ColumnDefinitions.Add(bal_cold);
			// Children.Add(view, left, top) puts each label in column left of row 0. The order is
			// voucher, customer, amount, payment, balance.
			chainHeader.Children.Add(lblChain6, 0, 0);
			chainHeader.Children.Add(lblChain7, 1, 0);
			chainHeader.Children.Add(lblChain9, 2, 0);
			chainHeader.Children.Add(lblChain10, 3, 0);
			chainHeader.Children.Add(lblChain8, 4, 0);

			Frame headerFrame = new Frame
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["HFrame"],

				Content = new StackLayout
				{
					Children =
					{
						chainHeader
					}
				}
			};

			// Zero padding and spacing mean the outer layout adds no space around the header
			// frame.
			return new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				Children =
				{
					headerFrame
				}
			};
		}
	}
}
