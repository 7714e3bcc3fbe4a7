/*
 * Code-built popups and helpers for the sale voucher entry page. AssignCustomerBalance pulls the
 * customer's credit info from the server and saves it into the local SaleCustomerBalance store.
 * OpenOptionPopup lists option values and writes the chosen one into VoucherObj.note.
 * OpenTempSaleVoucherPopup lists saved temporary vouchers; picking one reloads it with its child
 * rows into the page through AssignVoucherObj, ChangeColorAndVoucherType and AssignTitle. Each
 * popup sets its own flag (IsTappedOptionPopup or IsTappedTempVoucherList) so that repeated taps
 * do not stack duplicate popups.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Markup;
using RalriVio.Models;
using RalriVio.Globals;
using Plugin.Messaging;
using RalriVio.Controls;
using RalriVio.Resources;
using RalriVio.DataAccess;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Being async void, callers cannot await it or observe its exceptions, so every failure is
        /// caught here and shown in an error dialog. When there is no server connection or no
        /// VoucherObj, it does nothing and the cached balance is left as it was.
        /// </summary>
        private async void AssignCustomerBalance()
        {
            try
            {
                if (await Functions.IsConnectedWithServer())
                {
                    if (VoucherObj != null)
                    {
                        // customerid.Value throws when the voucher has no customer id; that
                        // exception reaches the catch below and its message is shown to the user.
                        Model.sale_customer_balance balance = await APIAccess.sale_customer.GetCustomerCreditInfo(VoucherObj.customerid.Value, VoucherObj.branchid);
                        // A null response leaves sale_customer_balance null, which skips the local
                        // save below rather than overwriting the stored row.
                        VoucherObj.sale_customer_balance = balance?.ToDerived<Model.sale_customer_balance, Models.SaleCustomerBalance>();
                        if (VoucherObj.sale_customer_balance != null)
                        {
                            // Acts as an upsert keyed by customerid: it inserts the first time a
                            // customer's balance is seen and updates the row on later calls.
                            if (await DataAccess.SaleCustomerBalance.GetAsync(VoucherObj.sale_customer_balance.customerid) == null)
                            {
                                await DataAccess.SaleCustomerBalance.InsertAsync(VoucherObj.sale_customer_balance);
                            }
                            else
                            {
                                await DataAccess.SaleCustomerBalance.UpdateAsync(VoucherObj.sale_customer_balance);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        void ExcuteViewModelCommand(object obj = null)
        {
            viewModel.LoadItemsCommand.Execute(obj);
            // The flag is cleared only after the load command has been issued, so the next check
            // of the flag does not reload the same data again.
            Globals.ShouldRefresh.IsShouldRefreshDataInSaleVoucher = false;
        }

        async Task OpenOptionPopup()
        {
            // Re-entry guard: a second tap while the popup is open returns without building
            // another popup. The Disappearing handler below clears the flag.
            if (IsTappedOptionPopup)
            {
                return;
            }
            IsTappedOptionPopup = true;
            BoxView line1 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"],
            };
            BoxView line2 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"],
            };
            Image closeBtn = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };
            closeBtn.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Pops the top popup, which is this options popup while it is showing.
                    await PopupNavigation.Instance.PopAsync();
                })
            });
            StackLayout stlTitleHeader = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label
                    {
                        Text = AppResources.Options,
                        FontSize = 18,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                    },
                    closeBtn,
                }
            };
            ListView lv = new ListView
            {
                ItemsSource = viewModel.DataOptionValueList,
                RowHeight = 45,
                HeightRequest = 46 * viewModel.DataOptionValueList?.Count ?? 0,
                ItemTemplate = new DataTemplate(() =>
                {
                    StackLayout stlContent = new StackLayout
                    {
                        Padding = 10,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                Style = (Style)Application.Current.Resources["TextStyle"],
                            }.Bind(Label.TextProperty, nameof(RalriVio.Models.OptionValue.ovalue))
                        }
                    };

                    return new ViewCell { View = stlContent };
                })
            };
            lv.ItemSelected += async (sd, er) =>
            {
                // Ignores selections that are not OptionValue, such as a null SelectedItem when
                // the selection is cleared.
                if (!(er.SelectedItem is Models.OptionValue item))
                {
                    return;
                }
                // The chosen option text replaces the voucher's note outright; it is not appended
                // to it.
                VoucherObj.note = item.ovalue;
                await PopupNavigation.Instance.PopAsync();
            };
            StackLayout stlLv = new StackLayout
            {
                Padding = 10,
                Children =
                {
                    lv
                }
            };
            Frame frmMain = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        stlTitleHeader,
                        line1,
                        stlLv,
                        line2
                    }
                },
                BackgroundColor = Color.White,
                Margin = 10,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 400,
            };

            PopupPage popup = new PopupPage
            {
                Content = frmMain,
            };
            // Clearing the guard on Disappearing covers every way the popup can close: the close
            // image, a row selection, or a background tap.
            popup.Disappearing += (sd, er) =>
            {
                IsTappedOptionPopup = false;
            };
            // The second argument turns off the push animation.
            await PopupNavigation.Instance.PushAsync(popup, false);
        }

        async Task OpenTempSaleVoucherPopup()
        {
            // Guards against double taps. Unlike the options popup, this flag is cleared as soon
            // as PushAsync finishes (see the end of the method), not when the popup closes.
            if (IsTappedTempVoucherList)
            {
                return;
            }
            IsTappedTempVoucherList = true;
            BoxView line1 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"],
            };
            Image closeBtn = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };
            closeBtn.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await PopupNavigation.Instance.PopAsync();
                })
            });
            StackLayout stlTitleHeader = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label
                    {
                        Text = AppResources.TempVoucherList,
                        FontSize = 18,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                    },
                    closeBtn,
                }
            };
            // The header shows either separate Voucher Id and Date columns or a single combined
            // "Voucher Id/Date" column. Which one depends on the view model's IsVisibleTabletLabel
            // and IsVisibleMobileLabel flags.
            Label voucherId = new Label
            {
                Text = AppResources.VoucherId,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            }.Bind(VisualElement.IsVisibleProperty, nameof(viewModel.IsVisibleTabletLabel), source: viewModel);
            Label voucherId2 = new Label
            {
                Text = AppResources.VoucherId + "/" + AppResources.Date,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            }.Bind(VisualElement.IsVisibleProperty, nameof(viewModel.IsVisibleMobileLabel), source: viewModel);
            Label invdate = new Label
            {
                Text = AppResources.Date,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            }.Bind(VisualElement.IsVisibleProperty, nameof(viewModel.IsVisibleTabletLabel), source: viewModel);
            Label total = new Label
            {
                Text = AppResources.Balance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End,
            };
            // The header has four columns (voucherId2, voucherId, invdate, total). The row
            // template below has three, so the alignment between header and rows depends on which
            // labels the visibility flags hide.
            Grid stlHeader = new Grid
            {
                Padding = new Thickness(10, 5, 10, 5),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    multi_cold,
                    custom_cold,
                    custom_cold,
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                },
                Children =
                {
                    {voucherId2,0,0},
                    {voucherId,1,0},
                    {invdate,2,0},
                    {total,3,0},
                }
            };

            Frame frmHeader = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout()
                {
                    Children =
                    {
                        stlHeader
                    }
                }
            };
            StackLayout stlTitle = new StackLayout()
            {
                Children =
                {
                    frmHeader
                }
            };

            CollectionView collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label voucher_ref_id = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    }.Bind(Label.TextProperty, nameof(SaleVoucherSync.voucher_ref_id));
                    Label invdateValue = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    }.Bind(Label.TextProperty, nameof(SaleVoucherSync.invdate), stringFormat: Variables.DateTimeFormat).Bind(VisualElement.IsVisibleProperty, nameof(viewModel.IsVisibleTabletLabel), source: viewModel);

                    // This second date label sits in row 1 of column 0, under the voucher id, and
                    // shows only when IsVisibleMobileLabel is true. The combined header column
                    // describes that stacked layout.
                    HideEmptyLabel invdate2 = new HideEmptyLabel()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    }.Bind(Label.TextProperty, nameof(SaleVoucherSync.invdate), stringFormat: Variables.DateTimeFormat).Bind(VisualElement.IsVisibleProperty, nameof(viewModel.IsVisibleMobileLabel), source: viewModel);

                    Label totalValue = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    }.Bind(Label.TextProperty, nameof(SaleVoucherSync.f_total_balance));

                    Grid gridData = new Grid
                    {
                        Padding = new Thickness(10, 5, 10, 5),
                        RowSpacing = 0,
                        RowDefinitions =
                        {
                            new RowDefinition{ Height = GridLength.Auto},
                            rowd
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                            custom_cold,
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                        },
                        Children =
                        {
                            {voucher_ref_id,0,0},
                            {invdate2,0,1},
                            {invdateValue,1,0},
                            {totalValue,2,0}
                        }
                    };

                    BoxView boxViewLine = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"],
                    };

                    StackLayout stl = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            gridData,
                            boxViewLine,
                        }
                    };

                    return stl;
                })
            };
            // Binding the ItemsSource to the view model, rather than assigning it once, keeps the
            // list in step with later changes to the DataTempSaleVoucherList property.
            collectionView.Bind(CollectionView.ItemsSourceProperty, nameof(viewModel.DataTempSaleVoucherList), source: viewModel);
            collectionView.SelectionChanged += async (sd, er) =>
            {
                try
                {
                    // Returns early on an empty selection, which the event also reports when the
                    // selection is cleared.
                    if (er.CurrentSelection == null || er.CurrentSelection.Count < 1)
                    {
                        return;
                    }
                    object obj = er.CurrentSelection.First();
                    if (!(obj is SaleVoucherSync selectedItem))
                    {
                        return;
                    }
                    // The loading dialog must be hidden on both the success path and the error
                    // path; otherwise it stays on screen.
                    await Controls.AlertDialog.ShowLoading(AppResources.Loading);
                    // Marks the page as editing an existing voucher before the stored voucher
                    // replaces the current one.
                    viewModel.IsNewVoucher = false;


                    // The list item is only a summary row, so the full voucher with its child
                    // records is read again by voucherid. Without this, AssignVoucherObj would
                    // receive the row without its children.
                    SaleVoucherSync tempSale = await DataAccess.SaleVoucher.GetWithChildAsync(selectedItem.voucherid);
                    AssignVoucherObj(tempSale);
                    // Voucher type and colours follow the loaded voucher's invtype, and the title
                    // is set after them.
                    ChangeColorAndVoucherType(tempSale.invtype);
                    AssignTitle();
                    if (Variables.isPhone)
                    {
                        // On phones the view switches to the invoice tab so the loaded voucher is
                        // visible. The handler is called directly with null sender and args.
                        InvoiceTab_Tapped(null, null);
                    }
                    await Controls.AlertDialog.HideLoading();
                    await PopupNavigation.Instance.PopAsync();
                }
                catch (Exception ex)
                {
                    // Hides the loading dialog before showing the error, so the two dialogs do not
                    // overlap.
                    await Controls.AlertDialog.HideLoading();
                    await Controls.AlertDialog.ShowErrorDialog(ex.Message);
                }
            };

            StackLayout stlList = new StackLayout
            {
                Padding = 10,
                Children =
                {
                    stlTitle,
                    collectionView
                }
            };

            Frame frmMain = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        stlTitleHeader,
                        line1,
                        stlList,
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // CloseWhenBackgroundIsClicked is false, so the popup closes only through the close
            // image or a successful selection. BindingContext is the page itself.
            PopupPage popup = new PopupPage
            {
                Content = frmMain,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false,
            };
            await PopupNavigation.Instance.PushAsync(popup, false);
            // Reached once the push completes, while the popup is still showing. The flag
            // therefore only blocks taps that arrive while the popup is being built and pushed.
            IsTappedTempVoucherList = false;
        }
    }
}
