/*
 * Event handlers for the credit payment entry page, kept in a separate part of the page class. One
 * handler builds and shows a popup listing the page's credit notes. Picking a row copies that
 * note's amount and ids into SaleCashReceive, locks the currency and amount inputs, clears the
 * account and closes the popup. The other handlers save the entry with a busy guard and react when
 * the receive amount loses focus. When the amount's sign flips, they switch the labels between
 * receipt and payment wording, refilter the data and recalculate credit amounts for online data.
 * The handlers share the page's flags, SaleCashReceive and previousReceiveAmount.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class CreditPaymentEntryPage : ContentPage
    {
        /// <summary>
        /// Builds the whole popup in code each time it is opened, rather than reusing one instance,
        /// and pushes it with the page as its binding context.
        /// </summary>
        async void CreditNote_Clicked(object sender, EventArgs e)
        {
            // Guards against a second tap while a push is already in progress.
            if (IsOpenedCreditNotePopup == true)
            {
                return;
            }
            else
            {
                IsOpenedCreditNotePopup = true;
            }

            var line1 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            var line2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            var close = new Image() { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            // The close image is one of only two ways out of the popup, because background taps
            // are turned off on the modal below.
            close.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () => { await PopupNavigation.Instance.PopAsync(); }) });

            var lblList = new Label() { Text = AppResources.CreditNote, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            var header = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lblList,
                    close
                }
            };

            var lblCreditNoteList = new Label() { Text = AppResources.RefID + "/" + AppResources.Date, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var lblNote = new Label() { Text = AppResources.Note, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // This is a path binding with no explicit source, so it resolves against the modal's
            // BindingContext, which is the page, and shows or hides the Note column header
            // together with the row cells.
            lblNote.SetBinding(Label.IsVisibleProperty, nameof(IsVisibleTabletLabel), BindingMode.OneWay, null);
            var lblTotalAmount = new Label() { Text = AppResources.TotalAmount, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            //Grid
            var headerGrid = new Grid()
            {
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 5,
                RowDefinitions =
                {
                    new RowDefinition{Height=GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = GridLength.Star},
                    cold,
                    new ColumnDefinition{Width = GridLength.Star},
                }
            };

            // Column 0 holds ref id and date, column 1 the note and column 2 the amount, matching
            // the cell layout in the item template.
            headerGrid.Children.Add(lblCreditNoteList, 0, 0);

            headerGrid.Children.Add(lblNote, 1, 0);

            headerGrid.Children.Add(lblTotalAmount, 2, 0);


            var headerFrame = new Frame() { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { headerGrid } } };

            var headerStack = new StackLayout() { Spacing = 0, Padding = new Thickness(10, 10, 10, 0), Children = { headerFrame } };

            var collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var lblCrediNoteRefId = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // Inside the template the BindingContext is the CreditNote item, so plain
                    // paths bind to the item's own properties.
                    lblCrediNoteRefId.SetBinding(Label.TextProperty, $"{nameof(CreditNote.cnote_ref_id)}");

                    var lblDate = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    lblDate.SetBinding(Label.TextProperty, $"{nameof(CreditNote.createdate)}", BindingMode.OneWay, null, Variables.DateTimeFormat);

                    var lblNote = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    lblNote.SetBinding(Label.TextProperty, $"{nameof(CreditNote.note)}");
                    // The note cell needs an explicit source of this, because its visibility flag
                    // lives on the page and not on the CreditNote item.
                    lblNote.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), source: this));

                    var lblTotalAmount = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    // The amount is formatted with the string format from
                    // Options.options.SpDecFormat, and the date above uses
                    // Variables.DateTimeFormat in the same way.
                    lblTotalAmount.SetBinding(Label.TextProperty, nameof(CreditNote.total_amount), BindingMode.OneWay, null, Options.options.SpDecFormat);


                    var grid = new Grid()
                    {
                        Padding = new Thickness(10, 5, 10, 5),
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                        {
                            new RowDefinition{Height=GridLength.Auto},
                            new RowDefinition{Height=GridLength.Auto},
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{Width = GridLength.Star},
                            cold,
                             new ColumnDefinition{Width = GridLength.Star},
                        }
                    };


                    grid.Children.Add(lblCrediNoteRefId, 0, 0);
                    grid.Children.Add(lblDate, 0, 1);
                    grid.Children.Add(lblNote, 1, 0);
                    // The note spans both rows so that long text wrapped by CharacterWrap can sit
                    // beside the ref id and date lines.
                    Grid.SetRowSpan(lblNote, 2);
                    grid.Children.Add(lblTotalAmount, 2, 0);

                    var separator = new BoxView() { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    var stack = new StackLayout() { Padding = 0, Spacing = 0, Children = { grid, separator } };

                    return stack;
                })
            };
            // The binding resolves CreditNoteList on the page through the modal's BindingContext.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(CreditNoteList));
            collectionView.SelectionChanged += CreditNoteCollectionView_SelectionChanged;

            var listStack = new StackLayout() { Spacing = 0, Padding = new Thickness(10, 0, 10, 10), Children = { collectionView } };

            var frame = new Frame()
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        header,
                        line1,
                        headerStack,
                        listStack
                    }
                }
            };

            var modal = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false,
                Content = frame
            };
            modal.Disappearing += (sd, er) => { };
            // PushAsync is awaited with animation off, and the flag is cleared once it returns, so
            // it only blocks re-entry during the push itself.
            await PopupNavigation.Instance.PushAsync(modal, false);
            IsOpenedCreditNotePopup = false;


        }

        /// <summary>
        /// Turns a tapped credit note into the receipt amount, which then shows a credit note ref
        /// id instead of an account.
        /// </summary>
        private async void CreditNoteCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // The flag stops the handler from running again while it is still working, for example
            // if the selection changes again before the popup has closed.
            if (IsTappedCreditnoteListRow == true || args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }
            // Only the first selected item is used. An item that is not a CreditNote is ignored
            // without any change.
            var creditNote = args.CurrentSelection.First() as CreditNote;

            if (creditNote == null)
            {
                return;

            }
            IsTappedCreditnoteListRow = true;
            // The receive amount is taken as-is from the note's total_amount.
            SaleCashReceive.receive_amount = creditNote.total_amount;
            SaleCashReceive.is_credit_note = true;
            SaleCashReceive.cnoteid = creditNote.cnoteid;
            SaleCashReceive.cnote_ref_id = creditNote.cnote_ref_id;
            slCreditNoteRefId.IsVisible = true;
            // Currency and amount are disabled so that they stay as they came from the credit
            // note.
            ppCurrency.IsEnabled = false;
            neReceive.IsEnabled = false;
            // The account is cleared and its layout hidden, because the receipt is now tied to the
            // credit note rather than to an account.
            SaleCashReceive.accid = null;
            SaleCashReceive.account = null;
            slAccount.IsVisible = false;

            await PopupNavigation.Instance.PopAsync(true);



            // The flag is reset only after the popup has closed, so later selections are handled
            // again.
            IsTappedCreditnoteListRow = false;

        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // isBusy drops extra taps while a save is running. The finally block resets it even
            // when Save throws, and the exception message is shown instead.
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                await Save();
            }
            catch (Exception ex)
            {
                // Handle when you get exception
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }
        }
        async void ReceiveAmount_Unfocused(object sender, FocusEventArgs e)
        {

            try
            {
                // Same sign as before means the labels need no change. A return inside try still
                // runs the finally block, so DoProcessAfterChanges and HideLoading are called on
                // these early exits as well.
                if (IsNegative(previousReceiveAmount) && IsNegative(SaleCashReceive.receive_amount))
                {
                    return;
                }
                else if (IsPositive(previousReceiveAmount) && IsPositive(SaleCashReceive.receive_amount))
                {
                    return;
                }

                // Zero counts as positive, because IsPositive uses >=. For example, going from 100
                // to -50 passes both checks above and sets the payment wording, and going from -50
                // back to 0 restores the receipt wording.
                if (IsNegative(SaleCashReceive.receive_amount))
                {
                    lblReceiveNo.Text = AppResources.PaymentNo;
                    lblReceive.Text = AppResources.PurchasePayment;
                    lblHreceivenow.Text = AppResources.PurchasePayment;
                }
                else
                {
                    lblReceiveNo.Text = AppResources.CashReceiptNo;
                    lblReceive.Text = AppResources.Receive;
                    lblHreceivenow.Text = AppResources.Payment;
                }

                // The new value is stored only when the sign changed, because same-sign edits
                // return before this line.
                previousReceiveAmount = SaleCashReceive.receive_amount;

                // For invtype "t" the data is not refiltered, but the finally block still
                // recalculates.
                if (SaleCashReceive.invtype == "t") return;

                await AlertDialog.ShowLoading(AppResources.Loading);

                FilterData();
            }
            catch (Exception ex)
            {
                // Handle when you get exception
                await AlertDialog.ShowErrorDialog(ex.Message);

            }
            finally
            {
                // This runs in finally, so the credit amount on the voucher is recalculated even
                // when filtering throws.
                DoProcessAfterChanges();

                await AlertDialog.HideLoading();
            }



        }

        bool IsNegative(decimal value)
        {

            return value < decimal.Zero;

        }

        bool IsPositive(decimal value)
        {

            return value >= decimal.Zero;

        }

        void DoProcessAfterChanges()
        {
            // The recalculation is skipped unless the data is online and IsOldOnlineData reports
            // false.
            if (IsOldOnlineData() == true || IsOnlineData == false) return;

            CalculateCreditAmtOnVoucherByReceive(SaleCashReceive.receive_amount);

        }
    }
}
