/*
 * Turns the sale order held in Data into a new temporary voucher, either a sale invoice or a
 * proforma, converting the whole order or only the quantities the user enters. The button handler
 * checks the order's age, asks for the target type, confirms, and unlocks the order if needed. It
 * then converts the whole order directly or opens a popup where line quantities are edited. Both
 * paths send Data through AssignTempSaleVoucherData, then SaveTempVoucher, then navigate to the
 * saved voucher. SelectedCovertTo must be set by the handler before the helper reads it, and Data,
 * OrderQtyConfirm_Voucher and two re-entry flags are shared.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using Model;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Views
{
	public partial class SaleVoucherDetailView : ContentView
	{
		/// <summary>
		/// Each early return below still reaches the finally block, so the tap flag is always
		/// cleared and the button works again.
		/// </summary>
		private async void BtnConvertToSaleVoucher_Clicked(object sender, EventArgs e)
		{
			// The awaits below yield to the UI, so a second tap could start a parallel conversion;
			// this flag drops such taps until the first run ends.
			if (IsTappedConvertToVoucher) return;

			IsTappedConvertToVoucher = true;

			try
			{
				// An order is too old when it lies more than order_validity_day days in the past;
				// TotalDays is fractional, so with 7 days allowed an order 7.5 days old is refused
				// and one 6.9 days old passes.
				if (Data.invdate < DateTime.Now)
				{
					if ((DateTime.Now - Data.invdate).TotalDays > variables.order_validity_day)
					{
						await AlertDialog.ShowWarningDialog(AppResources.OverdueSaleOrderWarning);
						return;
					}
				}

				// A null result means the user closed the choice popup without picking, which ends
				// the conversion quietly.
				SelectedCovertTo = await OpenConvertToVoucherPopup();
				if (SelectedCovertTo is null) return;

				// Only "sale_invoice" gets the invoice wording; any other choice, including
				// "proforma_invoice", gets the proforma wording.
				var result = await AlertDialog.ShowConfirmationDialog(AppResources.ConfirmConvertToSaleVoucher + " " + Data.voucher_ref_id + " " + (SelectedCovertTo == "sale_invoice" ? AppResources.ConfirmConvertToSaleVoucher2 : AppResources.ConfirmConvertToProforma));

				if (result)
				{
					// A locked order may be converted only by a user allowed to unlock sale orders
					// for this date, and only after a second confirmation.
					if (Data.@lock)
					{

						if (!SaleManager.IsAccessSVPermission("o", Data.invdate, PermissionStatus.Unlock))
						{
							await
							   AlertDialog.ShowInformationDialog("Sale order(SO) is locked but you don't have a permission to unlock.");
							return;
						}

						if (!await AlertDialog.ShowConfirmationDialog("Sale order(SO) is locked.Do you want to unlock?")) return;

						// The unlock is only set on the in-memory order, which is then converted.
						Data.@lock = false;

					}

					// Answering No does not cancel; it switches to the partial path, where the
					// user picks quantities per line.
					var isConvertWholeVoucher = await AlertDialog.ShowConfirmationDialog("Click '" + AppResources.Yes + "' to convert the whole invoice." + "Click '" + AppResources.No + "' to convert partially.");

					if (!isConvertWholeVoucher)
					{
						// FOC lines are set aside so the quantity popup lists only charged lines.
						OrderQtyConfirm_FOC_Details = OrderQtyConfirm_Voucher.sale_vouchers_details.Select(svd => svd.CastObj<SaleVoucherDetail>()).Where(d => d.foc).ToArray();

						OrderQtyConfirm_Voucher.sale_vouchers_details = OrderQtyConfirm_Voucher.sale_vouchers_details.Where(d => !d.foc).ToArray();

						// The partial conversion continues in the popup's save handler, so this
						// handler returns here.
						await OpenOrderQtyConfirmPopup();

						return;
					}

					await AlertDialog.ShowLoading(AppResources.Loading);

					// Passing true skips recalculating promotions and totals, so a whole
					// conversion keeps the order's existing amounts.
					// On failure the helper returns null: Data keeps the order, and the save
					// refuses the null.
					var saleVoucher = await AssignTempSaleVoucherData(Data, true);
					// The helper changes the object it is given, here Data itself, in place, so a
					// non-null result is the same object with new type, id and date.
					if (saleVoucher != null) Data = saleVoucher;

					// The true argument is passed only on the whole-order path; the partial path
					// uses the default.
					if (await SaleManager.SaveTempVoucher(saleVoucher, true))
					{
						await PopupNavigation.Instance.PopAllAsync();

						// The route depends on invtype and is_remainingstock, both set by the
						// helper, so a proforma and a sale invoice open different screens.
						await Shell.Current.GoToAsync($"{SaleManager.GetVoucherRouteNameByType(Data.invtype, Data.is_remainingstock)}?From=list&VoucherId={Data.voucherid}");


					}

					// Loading is hidden whether the save succeeded or not.
					await AlertDialog.HideLoading();
				}



			}
			catch (Exception ex)
			{
				// Any exception ends the conversion with its message shown; the finally block
				// still clears the tap flag.
				await AlertDialog.ShowErrorDialog(ex.Message);
			}
			finally
			{
				IsTappedConvertToVoucher = false;
			}

		}

		/// <summary>
		/// Re-stamps the order as a new temporary voucher and returns it, or shows the error and
		/// returns null on any exception. The old reference and date are copied into oinfo before
		/// being overwritten, so that order matters; for example ref SO-001 keeps "SO-001, "
		/// followed by the formatted old date. invtype is set to "t" before a new id is requested,
		/// because the id depends on the type and the remaining-stock flag. Transport fee is looked
		/// up by the customer's city only when it is 0. Promotions and totals are recalculated only
		/// when isConvertWholeVoucher is false.
		/// </summary>
		private async Task<SaleVoucherSync> AssignTempSaleVoucherData(SaleVoucherSync saleVoucher, bool isConvertWholeVoucher)
		{
			try
			{

				// Only a proforma sets the remaining-stock flag; a sale invoice keeps whatever
				// value the order had.
				if (SelectedCovertTo == "proforma_invoice")
				{
					saleVoucher.is_remainingstock = true;
				}

				saleVoucher.oinfo = saleVoucher.voucher_ref_id + ", " + string.Format(Variables.DateTimeFormat, saleVoucher.invdate);

				saleVoucher.invtype = "t";

				saleVoucher.voucher_ref_id = await DataAccess.SaleVoucher.GetNewVoucherId(saleVoucher.invtype, saleVoucher.is_remainingstock);

				saleVoucher.invdate = DateTime.Now;

				saleVoucher.is_serverdata = false;

				if (saleVoucher.transport_fee == 0) saleVoucher.transport_fee = await SaleManager.GetTownshipDeliveryByCity(saleVoucher.sale_customer.cityid, saleVoucher.invtype);

				if (!isConvertWholeVoucher)
				{
					await SaleManager.CalculatePromotionAndVoucherTotals(saleVoucher, GetItemData(), GetPromotionData(), GetPromotion2DataByCusType());
				}

				return saleVoucher;
			}
			catch (Exception ex)
			{
				await AlertDialog.ShowErrorDialog(ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Builds and shows the popup that lists the order's charged lines with their order
		/// quantity and an entry for the invoice quantity. The flag blocks a second popup while
		/// this one is being built.
		/// </summary>
		private async Task OpenOrderQtyConfirmPopup()
		{
			if (IsOpenedOrderQtyConfirmPopup) return;

			IsOpenedOrderQtyConfirmPopup = true;

			var bvTop = new BoxView
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"],
			};

			var bvBottom = new BoxView
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"],
			};

			var ivCancel = new Image
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"]
			};

			var tgrCancel = new TapGestureRecognizer();
			// Cancel closes only the top popup and saves nothing.
			tgrCancel.Tapped += async (sd, er) =>
			{
				await PopupNavigation.Instance.PopAsync();
			};
			ivCancel.GestureRecognizers.Add(tgrCancel);

			var lblTitle = new Label
			{
				FontSize = 18,
				Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"],
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, 4, 0, 0)
			};

			// The popup's binding context is this view, so path bindings like this one and
			// Data.invdate resolve against the view's own properties.
			lblTitle.SetBinding(Label.TextProperty, "VoucherId");

			var pubHeaderStack = new StackLayout
			{
				Padding = 10,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					lblTitle,
					ivCancel
				}
			};

			var lblInvDate = new Label
			{
				FontSize = 16,
				Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// The date prefix and Variables.DateTimeFormat are joined into one format string
			// applied to the bound date.
			lblInvDate.SetBinding(Label.TextProperty, "Data.invdate", stringFormat: AppResources.Date + " : " + Variables.DateTimeFormat);

			lblInvDate.Focus();

			var headerStack = new StackLayout
			{
				Padding = new Thickness(5, 5, 5, 0),
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					lblInvDate,
				}
			};

			var lblCustomerCode = new Label
			{
				FontSize = 16,
				Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			lblCustomerCode.SetBinding(Label.TextProperty, new Binding(nameof(CustomerIdName), source: this));

			var stkCustomer = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5, 0, 5, 0),
				Children =
				{
					new Label
					{
						Text = AppResources.Customer + " : ",
						FontSize = 16,
						Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
					},

					lblCustomerCode
				}
			};

			var lblHedItem = new Label
			{
				Text = AppResources.Item,
				Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Start
			};

			var lblHedBarcode = new Label
			{
				Text = AppResources.Barcode,
				Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Start
			};

			var lblHedOrderQty = new Label
			{
				Text = AppResources.OrderQty,
				Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Center
			};

			var lblHedVoucherQty = new Label
			{
				Text = AppResources.VoucherQty,
				Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.End
			};

			// The three star columns split the width 2 : 1 : 1.5 between item, order quantity and
			// voucher quantity.
			var grdHeader = new Grid
			{
				BackgroundColor = Color.Transparent,
				RowSpacing = 0,
				Padding = new Thickness(10, 10, 10, 5),
				RowDefinitions =
				{
					new RowDefinition{  Height = GridLength.Auto },
				},
				ColumnDefinitions =
								{
									new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
									new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
									new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
								},
				Children =
								{
									{lblHedItem,0,0},
									{lblHedOrderQty,1,0},
									{lblHedVoucherQty,2,0}
								}

			};

			var frmHeader = new Frame
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["HFrame"],
				Content = new StackLayout
				{
					Children =
					{
						grdHeader
					}
				}
			};

			var stkList = new StackLayout
			{
				Padding = new Thickness(5, 5, 5, 0),
				Spacing = 0,
				Children = {
						 frmHeader,
					}
			};

			// Each template instance is bound to one detail line, so item_name, barcode,
			// order_qty, qty and foc name that line's fields.
			var clvList = new CollectionView
			{
				SelectionMode = SelectionMode.None,
				ItemTemplate = new DataTemplate(() =>
				{

					var lblName = new Label
					{
						FontSize = 14,
						Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
						VerticalTextAlignment = TextAlignment.Center
					};

					lblName.SetBinding(Label.TextProperty, "item_name");

					var lblBarcode = new Label
					{
						FontSize = 10,
						Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
						LineBreakMode = LineBreakMode.TailTruncation,
						FontAttributes = FontAttributes.Italic
					};

					lblBarcode.SetBinding(Label.TextProperty, "barcode");
					lblBarcode.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["GrayColor"];

					var lblOrderQty = new Label
					{
						FontSize = 14,
						Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
						VerticalTextAlignment = TextAlignment.Center
					};
					// With "#,0.0" a quantity of 1234.5 shows as 1,234.5 and 12 shows as 12.0.
					lblOrderQty.SetBinding(Label.TextProperty, "order_qty", stringFormat: "{0:#,0.0}");

					var entVoucherQty = new Entry
					{
						Keyboard = Keyboard.Numeric,
						Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameEntryStyle"],
						IsEnabled = true,
						Margin = -5
					};
					entVoucherQty.Focus();

					// The entry binds to the line's qty with a format string, so the typed quantity
					// is the invoice line's. One instance is added to all three grids; each add
					// moves it, so it ends in the last, the voucher quantity column.
					entVoucherQty.SetBinding(Entry.TextProperty, "qty", stringFormat: "{0:#,0.0}");

					var stkFoc = new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.Center,
						Children =
						{
							new Label
							{
								Text = AppResources.Foc+" : ",
								FontSize = 10,
								Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
							}
						}
					};

					// The FOC label is shown only for a FOC line.
					stkFoc.SetBinding(IsVisibleProperty, "foc");

					// Each row is three single-column grids whose star widths repeat the header's
					// 2, 1 and 1.5 ratios.
					return new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children =
								{
									new Grid
									{
										RowDefinitions =
										{
											new RowDefinition{ Height = new GridLength(5,GridUnitType.Absolute)},
											new RowDefinition{ Height = GridLength.Auto},
											new RowDefinition{ Height = new GridLength(2,GridUnitType.Absolute)},
											new RowDefinition{ Height = GridLength.Auto},
											new RowDefinition{ Height = new GridLength(3,GridUnitType.Absolute)}

										},
										ColumnDefinitions =
										{
											new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
										},
										Children =
										{
											{ lblName,0,1 },
											{	lblBarcode,0,3},
											{ entVoucherQty,0,3}

										}
									},
									new Grid
									{
										RowDefinitions =
										{
											new RowDefinition{ Height = new GridLength(5,GridUnitType.Absolute)},
											new RowDefinition{ Height = GridLength.Auto},
											new RowDefinition{ Height = new GridLength(2,GridUnitType.Absolute)},
											new RowDefinition{ Height = GridLength.Auto},
											new RowDefinition{ Height = new GridLength(3,GridUnitType.Absolute)}

										},
										ColumnDefinitions =
										{
											new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
										},
										Children =
										{

											{lblOrderQty,0,1},
											{entVoucherQty,0,3}
										}
									},
									new Grid
									{
										VerticalOptions = LayoutOptions.Center,
										RowDefinitions =
										{
											new RowDefinition{ Height = GridLength.Auto},
											new RowDefinition{ Height = new GridLength(5,GridUnitType.Absolute)},
											new RowDefinition{ Height = GridLength.Auto},
											new RowDefinition{ Height = new GridLength(2,GridUnitType.Absolute)},
											new RowDefinition{ Height = GridLength.Auto},
											new RowDefinition{ Height = new GridLength(3,GridUnitType.Absolute)}

										},
										ColumnDefinitions =
										{
											new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
										},
										Children =
										{
											stkFoc,
											{ entVoucherQty,0,4}
										}
									}

								}
					};
				}),
			};

			// The list shows the detail lines left in OrderQtyConfirm_Voucher after the FOC lines
			// were removed by the button handler.
			clvList.SetBinding(ItemsView.ItemsSourceProperty, "OrderQtyConfirm_Voucher.sale_vouchers_details");

			var stkListContent = new StackLayout
			{
				Children =
				{
					headerStack,
					stkCustomer,
					stkList,
					clvList
				}
			};

			var btnOrderQtyConfirmSave = new MyButton
			{
				Style = (Style)Xamarin.Forms.Application.Current.Resources["SaveButton"],
				HorizontalOptions = LayoutOptions.EndAndExpand,
			};

			// The popup is closed before the quantities are checked, so an invalid entry ends with
			// the error shown and no popup open.
			btnOrderQtyConfirmSave.Clicked += async (sd, er) =>
			{
				await PopupNavigation.Instance.PopAsync();

				// A line's invoice quantity lies between none and its order quantity.
				var IsValidVoucherQty = OrderQtyConfirm_Voucher.sale_vouchers_details.All(d => d.qty >= 0 && d.qty <= ((SaleVoucherDetail)d).order_qty);
				if (!IsValidVoucherQty)
				{
					await AlertDialog.ShowErrorDialog("Invalid Voucher Qty Input!");
					return;
				}

				await AlertDialog.ShowLoading(AppResources.Loading);

				// Each line's amount follows its quantity, as in the sale volume split.
				foreach (SaleVoucherDetail svd in OrderQtyConfirm_Voucher.sale_vouchers_details)
					svd.lineamount = Math.Round(functions.Calculate_Line_Amount(svd.qty, svd.price, svd.discount, svd.pro_type, svd.dis_plus, svd.discount_amount, Functions.GetCurrencyRate(svd.currid) / OrderQtyConfirm_Voucher.curr_rate), Voucher_CurrDecplace, MidpointRounding.AwayFromZero);

				// Passing false recalculates promotions and totals from the entered quantities. On
				// failure it returns null: Data keeps the order, and the save refuses the null.
				var saleVoucher = await AssignTempSaleVoucherData(Data, false);
				if (saleVoucher != null) Data = saleVoucher;

				// The save gets the recalculated voucher; on failure the user stays on the order
				// screen.
				if (await SaleManager.SaveTempVoucher(saleVoucher))
				{
					// the order's popup too, as on the whole-order path
					await PopupNavigation.Instance.PopAllAsync();
					await Shell.Current.GoToAsync($"{SaleManager.GetVoucherRouteNameByType(Data.invtype, Data.is_remainingstock)}?From=list&VoucherId={Data.voucherid}");
				}

				await AlertDialog.HideLoading();
			};

			var stkOrderQtyConfirmSave = new StackLayout
			{
				Padding = 10,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					btnOrderQtyConfirmSave
				}
			};

			var frmView = new Frame
			{
				Content = new StackLayout
				{
					Children =
					{
						pubHeaderStack,
						bvTop,
						stkListContent,
						bvBottom,
						stkOrderQtyConfirmSave
					}
				},
				BackgroundColor = Color.White,
				Padding = 0,
				CornerRadius = 5,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};

			// Background taps do not close this popup, so it is left only by the cancel image or
			// the save button.
			var popVoucherDetail = new Rg.Plugins.Popup.Pages.PopupPage
			{
				Content = frmView,
				BindingContext = this,
				CloseWhenBackgroundIsClicked = false,
				Padding = new Thickness(10)
			};

			// The popup is pushed without animation.
			await PopupNavigation.Instance.PushAsync(popVoucherDetail, false);

			// The flag is cleared once the push returns, so the popup can be opened again.
			IsOpenedOrderQtyConfirmPopup = false;
		}

	}
}
