/*
 * Backs the sale voucher detail panel. Bindable properties hold voucher settings such as terms,
 * goods status, salesperson, delivery date and signature, and the constructor binds named child
 * controls to them. Some user actions edit the shared Data document directly (terms, goods status,
 * currency, exchange flag) and report the change through OnDataChanged with a string key. Others
 * are passed to the host through the OnClick, OnButtonClicked and OnMainbtnClicked callbacks.
 * AddDetail_itemview builds each line-item row; its swipe-delete and tap-to-edit paths change
 * Data.Chk_item, refresh DetailTable, then call CalculateTotalAmount and CallChanged in that
 * order.
 */
using RalriVio.Controls;
using RalriVio.Converters;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Views.CustomerViews;
using RalriVio.Views.SalesPageViews;
using Model;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SaleVoucherDetailView : ContentView
	{
		public static readonly BindableProperty IsEditableProperty = BindableProperty.Create("IsEditable", typeof(bool), typeof(SaleVoucherDetailView), true);
		public static readonly BindableProperty IsExchangeProperty = BindableProperty.Create("IsExchange", typeof(bool), typeof(SaleVoucherDetailView), false);
		public static readonly BindableProperty IsPhotoEditableProperty = BindableProperty.Create("IsPhotoEditable", typeof(bool), typeof(SaleVoucherDetailView), false);

		/// <summary>
		/// The default collection is created once with the static field, so every instance that
		/// never sets Currency shares that same collection object.
		/// </summary>
		public static readonly BindableProperty CurrencyProperty = BindableProperty.Create("Currency", typeof(ObservableCollection<tbl_SaleOrderVoucher_Currency>), typeof(SaleVoucherDetailView), new ObservableCollection<tbl_SaleOrderVoucher_Currency>());
		public static readonly BindableProperty VoucherModeProperty = BindableProperty.Create("VoucherMode", typeof(string), typeof(SaleVoucherDetailView), "");
		public static readonly BindableProperty CheckCodeProperty = BindableProperty.Create("CheckCode", typeof(string), typeof(SaleVoucherDetailView), "");

		/// <summary>
		/// Stored as an int; in the constructor, the FOC total row's visibility is bound to this
		/// value through CommonConverter.boolConv.
		/// </summary>
		public static readonly BindableProperty is_blocked_promotionProperty = BindableProperty.Create("is_blocked_promotion", typeof(int), typeof(SaleVoucherDetailView), 0);
		/// <summary>
		/// The registered name "isTaxable" matches the int accessor below, so bindings must use
		/// that path rather than this field's name.
		/// </summary>
		public static readonly BindableProperty IsTaxable = BindableProperty.Create("isTaxable", typeof(int), typeof(SaleVoucherDetailView), 0);

		public static readonly BindableProperty EmailProperty = BindableProperty.Create("Email", typeof(string), typeof(SaleVoucherDetailView), "");
		public static readonly BindableProperty PersonInChargeProperty = BindableProperty.Create("PersonInCharge", typeof(string), typeof(SaleVoucherDetailView), "");
		public static readonly BindableProperty FaxProperty = BindableProperty.Create("Fax", typeof(string), typeof(SaleVoucherDetailView), "");

		public static readonly BindableProperty TermsCodeProperty = BindableProperty.Create("TermsCode", typeof(string), typeof(SaleVoucherDetailView), "");
		public static readonly BindableProperty GoodsCodeProperty = BindableProperty.Create("GoodsCode", typeof(string), typeof(SaleVoucherDetailView), "");

		/// <summary>
		/// The registered name is "SalespersonTitle", which is the path the constructor binds; the
		/// default caption comes from the app resources.
		/// </summary>
		public static readonly BindableProperty SalespersonTiltleProperty = BindableProperty.Create("SalespersonTitle", typeof(string), typeof(SaleVoucherDetailView), AppResources.FrmSaleOrder_SalespersonName);
		/// <summary>
		/// The default is read from the session's user detail when this static field is
		/// initialised, and every later instance that keeps the default gets that same name.
		/// </summary>
		public static readonly BindableProperty SalespersonProperty = BindableProperty.Create("Salesperson", typeof(string), typeof(SaleVoucherDetailView), RalriVio.Data.Session.userDetail.empname);

		/// <summary>
		/// Defaults to tomorrow's long date string, computed once when the static field is
		/// initialised rather than for each instance.
		/// </summary>
		public static readonly BindableProperty deliveredDateProperty = BindableProperty.Create("deliveredDate", typeof(string), typeof(SaleVoucherDetailView), DateTime.Now.AddDays(1).ToLongDateString());
		public static readonly BindableProperty SignImageProperty = BindableProperty.Create("SignImage", typeof(string), typeof(SaleVoucherDetailView), "");

		public bool IsEditable
		{
			get => (bool)GetValue(IsEditableProperty);
			set => SetValue(IsEditableProperty, value);
		}
		public bool IsExchange
		{
			get => (bool)GetValue(IsExchangeProperty);
			set => SetValue(IsExchangeProperty, value);
		}
		public bool IsPhotoEditable
		{
			get => (bool)GetValue(IsPhotoEditableProperty);
			set => SetValue(IsPhotoEditableProperty, value);
		}
		public ObservableCollection<tbl_SaleOrderVoucher_Currency> Currency
		{
			get => (ObservableCollection<tbl_SaleOrderVoucher_Currency>)GetValue(CurrencyProperty);
			set => SetValue(CurrencyProperty, value);
		}
		public string VoucherMode
		{
			get => (string)GetValue(VoucherModeProperty);
			set => SetValue(VoucherModeProperty, value);
		}
		public string CheckCode
		{
			get => (string)GetValue(CheckCodeProperty);
			set => SetValue(CheckCodeProperty, value);
		}
		public int is_blocked_promotion
		{
			get => (int)GetValue(is_blocked_promotionProperty);
			set => SetValue(is_blocked_promotionProperty, value);
		}

		public int isTaxable
		{
			get => (int)GetValue(IsTaxable);
			set => SetValue(IsTaxable, value);
		}

		public string Email
		{
			get => (string)GetValue(EmailProperty);
			set => SetValue(EmailProperty, value);
		}
		public string PersonInCharge
		{
			get => (string)GetValue(PersonInChargeProperty);
			set => SetValue(PersonInChargeProperty, value);
		}
		public string Fax
		{
			get => (string)GetValue(FaxProperty);
			set => SetValue(FaxProperty, value);
		}
		public string TermsCode
		{
			get => (string)GetValue(TermsCodeProperty);
			set => SetValue(TermsCodeProperty, value);
		}
		public string GoodsCode
		{
			get => (string)GetValue(GoodsCodeProperty);
			set => SetValue(GoodsCodeProperty, value);
		}
		public string SalespersonTitle
		{
			get => (string)GetValue(SalespersonTiltleProperty);
			set => SetValue(SalespersonTiltleProperty, value);
		}
		public string Salesperson
		{
			get => (string)GetValue(SalespersonProperty);
			set => SetValue(SalespersonProperty, value);
		}
		public string deliveredDate
		{
			get => (string)GetValue(deliveredDateProperty);
			set => SetValue(deliveredDateProperty, value);
		}
		public string SignImage
		{
			get => (string)GetValue(SignImageProperty);
			set => SetValue(SignImageProperty, value);
		}

		/// <summary>
		/// These callbacks are plain delegate fields, not events, so assigning one replaces any
		/// earlier handler; CloseSwipeView is extended with += by each row that AddDetail_itemview
		/// builds.
		/// </summary>
		public Action? OnClick;
		public Action? OnButtonClicked;
		public Action? OnMainbtnClicked;
		/// <summary>
		/// Receives a change key and the new value; the handlers below pass the keys "Exchange",
		/// "TERM", "GoodsCode" and "VatTaxComponents".
		/// </summary>
		public Action<string, object>? OnDataChanged;
		public Action? CloseSwipeView;

		public SaleVoucherDetailView()
		{
			InitializeComponent();

			// Copies the current IsExchange value once, during construction; this is an
			// assignment, not a binding.
			lblDocDateWithTime.IsExchange = IsExchange;
			// Visibility follows VoucherMode on this view through notsvstrConv.
			stkCheckCode.SetBinding(IsVisibleProperty, new Binding("VoucherMode", BindingMode.OneWay, Converters.CommonConverter.notsvstrConv, source: this));

			stkCustomizeDiscount.IsVisible = false;

			stkFocItemTotalAmount.SetBinding(IsVisibleProperty,
						   new Binding("is_blocked_promotion", BindingMode.OneWay, CommonConverter.boolConv, source: this));

			// Any change to the checkbox, including the toggle done in cbIsExchange_Tapped, writes
			// the flag into Data and reports it under the "Exchange" key.
			cbIsExchange.CheckedChanged += (sd, er) =>
			{
				Data.is_ichange = er.Value;
				OnDataChanged?.Invoke("Exchange", Data.is_ichange);
			};

			FYPicker.SetBinding(DateSelector.DataProperty, "fydate");
			FYPicker.SetBinding(DateSelector.BindingContextProperty, "fydateBind");
			// A later SetBinding on the same bindable property replaces the earlier one, so these
			// two bindings to this view's Data are the ones in effect.
			FYPicker.SetBinding(DateSelector.DataProperty, new Binding("Data.fydate", BindingMode.TwoWay, CommonConverter.docdateConv, source: this));
			FYPicker.SetBinding(DateSelector.BindingContextProperty, new Binding("Data", BindingMode.TwoWay, CommonConverter.docdateBindConv, source: this));

			// Both Text and Data follow TermsCode one way, so typing in the entry does not write
			// back to TermsCode; a selection goes through TERMPAYMENT_SelectCommand, which writes
			// Data.TermsCode.
			TermPaymentTermCode.SetBinding(EntryWithDropDown.TextProperty,
								   new Binding("TermsCode", BindingMode.OneWay, CommonConverter.notnullConv, source: this));
			TermPaymentTermCode.SetBinding(EntryWithDropDown.DataProperty,
								   new Binding("TermsCode", BindingMode.OneWay, CommonConverter.notnullConv, source: this));

			// No source is given here, so the TermsCode path resolves against the control's
			// inherited BindingContext, unlike the code entry above, which binds to this view.
			TermPaymentTermName.SetBinding(EntryWithDropDown.TextProperty,
						   path: "TermsCode",
						   converter: new PaymentTermNameConverter());
			TermPaymentTermName.SetBinding(EntryWithDropDown.DataProperty,
										   path: "TermsCode",
										   converter: new PaymentTermNameConverter());

			// Same one-way pattern as the term code; GOODS_STATUS_SelectCommand updates
			// Data.GoodsCode when a status is chosen.
			GoodsCodeName.SetBinding(EntryWithDropDown.TextProperty,
						   new Binding("GoodsCode", BindingMode.OneWay, CommonConverter.notnullConv, source: this));
			GoodsCodeName.SetBinding(EntryWithDropDown.DataProperty,
										   new Binding("GoodsCode", BindingMode.OneWay, CommonConverter.notnullConv, source: this));

			// The salesperson row is shown or hidden from SalespersonTitle, and the caption label
			// takes its text from the same title through stringColonConv.
			stkSalespersonName.SetBinding(IsVisibleProperty,
						   new Binding("SalespersonTitle", BindingMode.OneWay, CommonConverter.stringNotEmptyConv, source: this));
			lblSalespersonName.SetBinding(Label.TextProperty,
						   new Binding("SalespersonTitle", BindingMode.OneWay, CommonConverter.stringColonConv, source: this));
			lblSalespersonValue.SetBinding(Label.TextProperty,
						   new Binding("Salesperson", BindingMode.OneWay, CommonConverter.notnullConv, source: this));

			lblDeliveryDate.SetBinding(Label.TextProperty,
						   new Binding("deliveredDate", BindingMode.OneWay, CommonConverter.docdateConv, source: this));

			// This path also has no source, so SignImage is read from the image's BindingContext
			// rather than from this view's SignImage property, unless that context is this view.
			imgSign.SetBinding(Image.SourceProperty, "SignImage", converter: new LocalImageSourceConverter());

		}

		/// <summary>
		/// Passes the signature tap to the host's OnClick callback; nothing happens when no
		/// callback is assigned.
		/// </summary>
		private void imgSign_Tap(object sender, EventArgs e)
		{
			if (OnClick != null)
			{
				OnClick.Invoke();

			}
		}
		/// <summary>
		/// Lets a tap on the surrounding area toggle the checkbox. A disabled checkbox is left
		/// unchanged, and an enabled toggle fires CheckedChanged, which updates Data.is_ichange.
		/// </summary>
		private void cbIsExchange_Tapped(object s, EventArgs e)
		{
			if (this.cbIsExchange.IsEnabled == false)
				return;

			this.cbIsExchange.IsChecked = !this.cbIsExchange.IsChecked;
		}
		private void btnSearchCustomer_Clicked(object sender, EventArgs e)
		{
			if (OnButtonClicked != null)
			{
				OnButtonClicked.Invoke();
			}
		}

		/// <summary>
		/// Stores the chosen term's code on Data and passes the whole TermPayment to listeners
		/// under "TERM".
		/// </summary>
		private void TERMPAYMENT_SelectCommand(TermPayment obj)
		{
			Data.TermsCode = obj.term_code;
			OnDataChanged?.Invoke("TERM", obj);
		}

		#region CheckCode
		/// <summary>
		/// Builds a key from the session's employee code and dealer joined by an underscore; for
		/// example, employee code E1 and dealer D2 give "E1_D2".
		/// </summary>
		async void CheckCodeTapped(object sd, EventArgs e)
		{
			var key = RalriVio.Data.Session.userDetail.empcode + "_" + RalriVio.Data.Session.dealer;

			await Task.Run(() =>
			{
				// The register call runs on a worker thread, and CheckCode is set only after it
				// returns, so an exception from DbForward leaves CheckCode unchanged.
				APIAccess.APIAccessDAO.DbForward(new sv_register_check_code() { _params = key });
				CheckCode = key;
			});
		}
		#endregion

		private void TERM_SelectCommand(object obj)
		{

		}
		/// <summary>
		/// Keeps Data's foreign-currency pair (fycurrid, fyrate) in step with the picker. No
		/// selection, or picking the document's own currency, copies currid and currrate back;
		/// picking another currency copies its code and rate. For example, with currid A, picking B
		/// at rate 1.5 sets fycurrid to B and fyrate to 1.5.
		/// </summary>
		private void FYCurrency_SelectCommand(object param)
		{
			// An argument that is not a model_currency becomes null here and takes the reset
			// branch.
			var data = param as model_currency;
			if (data == null)
			{
				Data.fycurrid = Data.currid;
				Data.fyrate = Data.currrate;
			}
			else if (data.curr_code != Data.currid)
			{
				// Writes only when the code or the rate differs, so picking the current foreign
				// currency again leaves Data untouched.
				if (Data.fycurrid != data.curr_code || Data.fyrate != data.curr_rate)
				{
					Data.fycurrid = data.curr_code;
					Data.fyrate = data.curr_rate;
				}
			}
			else
			{
				Data.fycurrid = Data.currid;
				Data.fyrate = Data.currrate;
			}

		}

		#region GoodsCode

		/// <summary>
		/// The argument must be a GoodsStatus. Its Code goes into Data, and the status object is
		/// reported under "GoodsCode", the string that nameof yields.
		/// </summary>
		private void GOODS_STATUS_SelectCommand(object obj)
		{
			Data.GoodsCode = (obj as GoodsStatus).Code;
			OnDataChanged?.Invoke(nameof(SalesDoc.GoodsCode), obj);

		}
		#endregion

		/// <summary>
		/// Passes the current Data.VatTaxComponents collection under the "VatTaxComponents" key
		/// after the tax grid reports an edit.
		/// </summary>
		private void DynamicTaxGrid_Edited()
		{
			OnDataChanged?.Invoke(nameof(Data.VatTaxComponents), Data.VatTaxComponents);
		}

		/// <summary>
		/// On focus, strips display formatting so the user edits a plain number. Non-numeric text
		/// is cleared, and numeric text is passed through Unformat with the UnFormat option. The
		/// sender is cast to Entry, so only Entry controls suit this handler.
		/// </summary>
		private void txtPriceDisplay_Focused(object sender, FocusEventArgs er)
		{
			if (!((Entry)sender).Text.IsNumeric())
				((Entry)sender).Text = "";
			else
				((Entry)sender).Text = ((Entry)sender).Text.Unformat(Options.options.UnFormat);
		}

		/// <summary>
		/// Same focus rule for the discount field, but it uses the plain percent format option and
		/// reads the named txtSDisc control instead of the sender.
		/// </summary>
		private void txtSDisc_Focused(object sender, FocusEventArgs er)
		{
			if (!txtSDisc.Text.IsNumeric())
				txtSDisc.Text = "";
			else
				txtSDisc.Text = txtSDisc.Text.Unformat(Options.options.DcPercentPlainFormat);
		}

		#region table
		/// <summary>
		/// Builds one line-item row for DetailTable: a three-row grid with item name and line
		/// amount on top, quantity × price plus promotion, discount and tax notes in a strip below,
		/// and the custom discount amount at the bottom. Path-only bindings read the row's
		/// SalesDoc, while colours, background and width bind to this view.
		/// </summary>
		internal View AddDetail_itemview()
		{
			// The second column is fixed at 100 units for the right-aligned line amount; the first
			// column takes the remaining width.
			var TappableItemDetail = new Grid
			{
				RowSpacing = 0,
				Padding = new Thickness(10, 5, 10, 5),
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto},
					new RowDefinition { Height = GridLength.Auto},
					new RowDefinition { Height = GridLength.Auto}
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = 100 }
				}
			};
			TappableItemDetail.SetBinding(BackgroundColorProperty, new Binding("BackgroundColor", source: this));

			var lblItemName = new Label
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.CharacterWrap
			};
			lblItemName.SetBinding(Label.TextProperty, "itemname");
			lblItemName.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var lblQty = new Label
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			lblQty.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);
			lblQty.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var lblTimes = new Label
			{
				Text = " x ",
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			lblTimes.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var lblPrice = new Label
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			lblPrice.SetBinding(Label.TextProperty, "f_price");
			lblPrice.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var lblFocPromo = new Label
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				TextColor = Color.Red,
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// The "." path with an explicit source hands the converter a new PromotionLabel of
			// type "foc", so it receives that label object rather than the row's SalesDoc.
			lblFocPromo.SetBinding(Label.TextProperty, new Binding(".",
				converter: new PromoFormatConverter(),
				source: new PromotionLabel { type = "foc", isshow = false }));

			// The option's format is placed between " - (" and " % disc.)", so a discount shows as
			// a minus note in parentheses after the price.
			var discountFormat = " - (" + Options.options.DcPercentDecFormat + " % disc.)";
			var lblDiscount = new HideZeroLabel()
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			lblDiscount.SetBinding(Label.TextProperty, "discount", stringFormat: discountFormat);
			lblDiscount.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var lblDiscPromo = new HideZeroLabel()
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// Data.currid is read when the row is built and stored in the label object, so the
			// converter sees the currency in effect at that time.
			lblDiscPromo.SetBinding(Label.TextProperty, new Binding(".",
				converter: new PromoFormatConverter(),
				source: new PromotionLabel { type = "dis", isshow = true, currid = Data.currid }));
			lblDiscPromo.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var lblTax = new HideZeroLabel()
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// The tax note uses the currency's decimal format from Functions.GetDecFormat, read
			// once here, as are the line-amount and discount-amount formats below.
			lblTax.SetBinding(Label.TextProperty, "tax",
				stringFormat: " + (" + Functions.GetDecFormat(Data.currid) + " % tax)");
			lblTax.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var lblLineAmount = new Label
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			lblLineAmount.SetBinding(Label.TextProperty, "lineamount", stringFormat: Functions.GetDecFormat(Data.currid));
			lblLineAmount.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var lblDiscountAmount = new HideZeroLabel()
			{
				Style = (Style)Application.Current.Resources["TextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// The text reads as the resource caption, a colon, the amount in the currency's
			// format, then the currency id.
			lblDiscountAmount.SetBinding(Label.TextProperty, "discount_amount",
				stringFormat: AppResources.CustomizeDiscount + " : " + Functions.GetDecFormat(Data.currid) + " " + Data.currid);
			lblDiscountAmount.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

			var TappableGrid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
					, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
					, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
					, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
					, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
					, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
					, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
				}
			};
			// Columns 0 to 6 hold quantity, " x ", price, FOC promotion, discount promotion,
			// percent discount and tax, in that order.
			TappableGrid.Children.Add(lblQty, 0, 0);
			TappableGrid.Children.Add(lblTimes, 1, 0);
			TappableGrid.Children.Add(lblPrice, 2, 0);
			TappableGrid.Children.Add(lblFocPromo, 3, 0);
			TappableGrid.Children.Add(lblDiscPromo, 4, 0);
			TappableGrid.Children.Add(lblDiscount, 5, 0);
			TappableGrid.Children.Add(lblTax, 6, 0);

			TappableItemDetail.Children.Add(lblItemName, 0, 0);
			TappableItemDetail.Children.Add(lblLineAmount, 1, 0);
			TappableItemDetail.Children.Add(TappableGrid, 0, 1);
			// The strip and the discount amount span both outer columns, so they can also use the
			// width under the line amount.
			Grid.SetColumnSpan(TappableGrid, 2);
			TappableItemDetail.Children.Add(lblDiscountAmount, 0, 2);
			Grid.SetColumnSpan(lblDiscountAmount, 2);

			var deleteItem = new SwipeItemView
			{
				Content = new StackLayout
				{
					Padding = 0,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Children = {
						new StackLayout{
							Children={
								new Image {Source=ImageSource.FromFile("delete.png"),
									WidthRequest=50,HeightRequest=50,
									HorizontalOptions=LayoutOptions.CenterAndExpand,
									VerticalOptions=LayoutOptions.CenterAndExpand
								}
							},
							BackgroundColor = Color.Red,
							WidthRequest = 60,
							VerticalOptions = LayoutOptions.FillAndExpand
						}
					}
				},
				Command = new Command(async (param) =>
				{
					// The swipe parameter is the row's SalesDoc, supplied by the "." binding on
					// CommandParameter below.
					var toDel = TypedParameter.Parameter<SalesDoc>.Check(param);
					var Resource = TypedParameter.Parameter<tbl_SaleOrderVoucher_Promotion>.Check(toDel.Promo.FirstOrDefault());
					// Only rows whose first promotion is missing, untyped or of type "FOC" are
					// deleted; a row with any other promotion type stays, and nothing is reported.
					if (Resource == null || Resource.type == "FOC" || Resource.type == null)
					{
						Data.Chk_item.Remove(toDel);
						// The table is given the whole Chk_item list here, while the edit path
						// below shows only rows whose taskid is above zero.
						this.DetailTable.Data = Data.Chk_item;
						// Same order as the edit and exchange paths: recalculate totals, then call
						// CallChanged.
						CalculateTotalAmount();
						CallChanged();
					}
				})
			};
			deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, ".");
			// The delete action is hidden on rows whose foc flag is true.
			deleteItem.SetBinding(IsVisibleProperty, "foc", converter: new InverseBoolConverter());

			var swipeView = new SwipeView
			{
				RightItems = new SwipeItems(new List<SwipeItemView> { deleteItem }),
				Content = TappableItemDetail
			};

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Command = new Command(async param =>
			{
				// A null parameter adds a new empty SalesDoc to Chk_item before anything is
				// checked, so that item stays in the list even if the alert below stops the edit.
				var toEdit = TypedParameter.Parameter<SalesDoc>.Check(param);
				if (toEdit == null)
				{
					toEdit = new SalesDoc();
					Data.Chk_item.Add(toEdit);
				}
				// item_command names the page to navigate to; without it, the edit stops with the
				// Incomplete message.
				if (toEdit.item_command == null || toEdit.item_command == "")
				{
					await App.DisplayAlert(Res.Msg.Incomplete);
					return;
				}
				// The outgoing item is marked with PromoBlocked, while the returned item is marked
				// from Data.is_blocked_promotion below.
				toEdit.is_blocked_promotion = PromoBlocked;
				var Result = await App.Navigation.Navigate_async(toEdit.item_command);
				// The result falls into three cases: an error is shown and ends the edit, a null
				// item means there is nothing to apply, and a SalesDoc is merged back.
				var item = TypedResult.Result<SalesDoc>.Check(Result,out var error);
				if (error != null)
				{
					await App.DisplayAlert(error);
					return;
				}
				else if (item == null)
				{
					return;
				}

				var Resource = TypedParameter.Parameter<tbl_SaleOrderVoucher_Promotion>.Check(item.Promo.FirstOrDefault());
				// Same promotion rule as delete: a returned item whose first promotion has another
				// type is not applied.
				if (Resource == null || Resource.type == "FOC" || Resource.type == null)
				{
					if (item != null)
						item.is_blocked_promotion = Data.is_blocked_promotion;

					// UpdateFirstIndex receives the returned item; the table is then rebuilt from
					// Chk_item, keeping only rows whose taskid is above zero.
					Data.Chk_item.UpdateFirstIndex(item);
					this.DetailTable.Data = Data.Chk_item.Where(p => p.taskid > 0).ToObservableCollection();
					CalculateTotalAmount();
					CallChanged();
				}
			});
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			swipeView.GestureRecognizers.Add(tapGestureRecognizer);

			// The binding source is the object in BindingContext at the moment the row is built,
			// and its IsEditable value drives the swipe view.
			swipeView.SetBinding(IsEnabledProperty, new Binding(nameof(IsEditable), BindingMode.TwoWay, source: BindingContext));

			// Each row adds its own handler, so one CloseSwipeView call closes every row built so
			// far.
			CloseSwipeView += () => swipeView.Close();

			var content = new StackLayout
			{
				Children = { swipeView },
			};

			var separator = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"], Color = Color.FromHex("#333333"), HeightRequest = 0.5 };

			var itemView = new StackLayout
			{
				Padding = new Thickness(0, 0, 0, 1),
				Spacing = 0,
				Children = { content, separator }
			};
			// Row width follows DataTemplateWidth on this view.
			itemView.SetBinding(WidthRequestProperty, new Binding("DataTemplateWidth", source: this));

			return itemView;
		}
		#endregion
		/// <summary>
		/// Passes the main add-item button to the host's OnMainbtnClicked callback when one is
		/// assigned.
		/// </summary>
		private void BtnMainAddItem(object sender, EventArgs e)
		{
			if (OnMainbtnClicked != null)
			{
				OnMainbtnClicked.Invoke();
			}
		}
		async Task<CheckedExchange> customizeBook()
		{
			// ExchangeResult is passed by ref into the popup's constructor. The push completes once the
			// popup is shown, so the value is read only after the popup has closed.
			CheckedExchange ExchangeModal = new CheckedExchange(ref ExchangeResult);
			// Disappearing completes this source; TrySetResult ignores any later Disappearing
			// instead of throwing.
			var closed = new TaskCompletionSource<bool>();
			ExchangeModal.Disappearing += (sd, er) => closed.TrySetResult(true);
			await Navigation.PushPopupAsync(ExchangeModal);
			await closed.Task;
			return ExchangeResult;
		}
		/// <summary>
		/// Turns on exchange mode. The flag is always set, but the notification and the reset of
		/// amounts, codes and delivery date happen only when OnDataChanged has a handler.
		/// </summary>
		private void OnExchange()
		{
			Data.is_ichange = true;
			if (OnDataChanged != null)
			{
				// Listeners are told before the fields below are cleared, so during the callback
				// Data still holds the old totals, codes and tax components.
				OnDataChanged.Invoke("Exchange", Data.is_ichange);
				Data.VatTaxComponents.Clear();
				Data.TaxAmount = 0;
				Data.TotalAmount = 0;
				Data.DocAmount = 0;
				Data.Disc_Value1 = 0;
				Data.Disc_Value2 = 0;
				Data.TermsCode = "";
				Data.GoodsCode = "";
				// The delivery date goes back to tomorrow as a long date string, the same form as
				// the deliveredDate property's default.
				Data.deliveredDate = DateTime.Now.AddDays(1).ToLongDateString();
				Iskeypress = false;
				// Only rows whose taskid is above zero are shown; totals are recalculated after
				// that.
				DetailTable.Data = Data.Chk_item.Where(p => p.taskid > 0).ToObservableCollection();
				CalculateTotalAmount();
				CallChanged();
			}
		}
		/// <summary>
		/// Opens the exchange history page for the tapped listing; the navigation task is
		/// discarded, so the handler returns without waiting for it.
		/// </summary>
		private void ExchangeHistoryItem_ClickCommand(object param)
		{
			var exchangeHistory = TypedParameter.Parameter<VoucherListing>.Check(param);

			_ = App.Navigation.Navigate(new ExchangeHistory(exchangeHistory));

		}
		/// <summary>
		/// Same pattern for the return history page; the local named ExchangeHistory holds the
		/// tapped VoucherListing.
		/// </summary>
		private void ReturnHistoryItem_ClickCommand(object param)
		{
			var ExchangeHistory = TypedParameter.Parameter<VoucherListing>.Check(param);
			_ = App.Navigation.Navigate(new ReturnHistory(ExchangeHistory));
		}
	}
}
