/*
 * Shows the lines of a tapped credit-note group in a popup built entirely in code. When a row of
 * creditnotedetail_collectionView is selected, the handler takes the selected
 * CreditNoteDetailGroupBy and attaches each detail line to its item from ItemList. It then builds
 * a PopupPage with the credit note number, total amount, description, a column header and a
 * CollectionView of the lines. The page's IsTappedCreditnoteDetailListRow flag stays true from
 * building until after the popup is pushed and the list selection is cleared, so the selection
 * reset cannot open a second popup. Column and row definitions (cn_vnocold, cn_multicold, cold,
 * rowd) and the visibility properties come from the rest of the page class.
 */
using System;
using System.Linq;
using System.Net.Http;

using Microsoft.AspNetCore.SignalR.Client;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RalriVio.Controls;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
	{
        /// <summary>
        /// Runs on every selection change of the credit-note list, including the change this
        /// handler causes itself when it clears SelectedItem at the end.
        /// </summary>
        private async void CreditNoteDetailCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // While a popup is being built or pushed, further selection events are ignored, so no
            // second popup opens.
            if (IsTappedCreditnoteDetailListRow == true)
            return;

            // An empty selection is what arrives after SelectedItem is set to null, so there is
            // nothing to show.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            // Only the first selected entry is used; anything that is not a
            // CreditNoteDetailGroupBy casts to null and is rejected below.
            var data = args.CurrentSelection.First() as CreditNoteDetailGroupBy;

            if (data == null)
                return;

            // Select is deferred: the lookup runs when the CollectionView enumerates ItemsSource,
            // and again on any later enumeration, writing item onto the original detail objects
            // rather than onto copies.
            var filter = data.creditNoteDetails.Select(cnd =>
            {
                // Find returns the first item with a matching itemid, or null when none matches.
                cnd.item = ItemList.Find(i => i.itemid == cnd.itemid);
                if (cnd.item == null)
                {
                    // An unmatched line gets a placeholder item with an empty name, so the
                    // "item.item_name" bindings below always find a non-null item.
                    cnd.item = new ItemSync();
                    cnd.item.item_name = "";
                }
                return cnd;
            });


            CollectionView collectionView = null;
            // Set before the first await, so a selection event raised while the popup is building
            // is dropped at the top of the handler.
            IsTappedCreditnoteDetailListRow = true;
            var close = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var creditnotenolayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label {
                        Text = data?.groupkey?.creditnote_no,
                        FontSize=18,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"]
                    },
                    close
                }
            };
            close.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async (o) =>
                {
                    // Pops the topmost popup with animation; this is the credit-note popup as long
                    // as nothing else was pushed above it.
                    await PopupNavigation.Instance.PopAsync(true);
                }
                )
            });

            var descriptionlabel = new Label
            {
                Text = AppResources.Description,
                Style = (Style)Application.Current.Resources["ReadOnlyTitleStyle"]
            };

            // Grow factors split free row space in a 0.4 to 1 ratio; for example, 140 units of
            // spare width give 40 to the caption and 100 to the description.
            FlexLayout.SetGrow(descriptionlabel, 0.4f);

            var decription = new Label
            {
                Text = data?.groupkey?.description,
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.CharacterWrap,
                FontSize = 16
            };

            FlexLayout.SetGrow(decription, 1f);

            var descflex = new FlexLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                Direction = FlexDirection.Row,
                Children = { descriptionlabel, decription }
            };



            var totalamtlabel = new Label
            {
                Text = AppResources.TotalAmount,
                Style = (Style)Application.Current.Resources["ReadOnlyTitleStyle"]
            };

            FlexLayout.SetGrow(totalamtlabel, 0.4f);

            // A group without a key shows 0, formatted with the decimal places of the default
            // currency.
            var totalAmount = new Label
            {
                Text = Functions.GetNumberFormattedString(data?.groupkey?.totalamount ?? 0, Functions.GetDecimalPlace(Variables.DefaultCurrencyId)),
                Style = (Style)Application.Current.Resources["TextStyle"],
                FontSize = 16
            };

            FlexLayout.SetGrow(totalAmount, 1f);

            var amountflex = new FlexLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                Direction = FlexDirection.Row,
                Children = { totalamtlabel, totalAmount }
            };

            var recNoLabel1 = new Label
            {
                Text = AppResources.VoucherId,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // These header bindings have no explicit source, so they resolve against the popup's
            // BindingContext, which is this page.
            recNoLabel1.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            var itemNoLabel = new Label
            {
                Text = AppResources.VoucherId + "/" + AppResources.ItemName,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The combined voucher/item caption is the mobile header, shown in place of the
            // separate voucher and item-name captions bound to IsVisibleTabletLabel.
            itemNoLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");

            var itemNameLabel = new Label
            {
                Text = AppResources.ItemName,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            itemNameLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            var qtyLabel = new Label
            {
                Text = AppResources.Qty,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            var amountLabel = new Label
            {
                Text = AppResources.Amount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            // The header has five columns (tablet voucher, mobile voucher/item, item name, qty,
            // amount), and only the captions whose visibility binding is true show.
            var grid1 = new Grid
            {
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 5,
                RowSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto }
                        },
                ColumnDefinitions =
                        {
                            cn_vnocold,
                            cn_multicold,
                            cold,
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                        },
                Children = {
                            { recNoLabel1, 0, 0 },
                            { itemNoLabel, 1, 0 },
                            { itemNameLabel, 2, 0 },
                            { qtyLabel, 3, 0 },
                            { amountLabel, 4, 0 }
                        }
            };

            var CNDFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = { grid1 }
                }
            };


            // SelectionMode None makes the popup list display-only, so tapping a line raises no
            // selection.
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemsSource = filter,
                ItemTemplate = new DataTemplate(() =>
                {

                    // Inside the template each row's BindingContext is one detail line, so plain
                    // paths such as "voucher_ref_id" read the line's own properties.
                    var vocherNolabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };

                    vocherNolabel.SetBinding(Label.TextProperty, "voucher_ref_id");

                    var itemNameentry = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };

                    itemNameentry.SetBinding(Label.TextProperty, "item.item_name");
                    // source: this points the visibility binding at the page, because the row's
                    // own context is the detail line and has no IsVisibleTabletLabel.
                    itemNameentry.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    // On mobile the item name sits beneath the voucher number in the second row of
                    // column 0 instead of in its own column.
                    var itemNameLabel = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };

                    itemNameLabel.SetBinding(Label.TextProperty, "item.item_name");
                    itemNameLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

                    var qtyLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    // Qty and amount are formatted with the app-wide format strings held in
                    // Options.options.
                    qtyLabel.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);
                    var amountLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    amountLabel.SetBinding(Label.TextProperty, "amount", stringFormat: Options.options.SpDecFormat);

                    // Each row grid uses four columns, with the voucher in a 2-star column, and
                    // shares the cold definition with the header grid.
                    var grid = new Grid
                    {
                        ColumnSpacing = 5,
                        RowSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),
                        RowDefinitions = {
                           new RowDefinition { Height = GridLength.Auto },
                           rowd
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            cold,
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                        Children = {
                            { vocherNolabel, 0, 0 },
                            { itemNameLabel, 0, 1 },
                            { itemNameentry, 1, 0 },
                            { qtyLabel, 2, 0 },
                            { amountLabel, 3, 0 }
                        }
                    };
                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            grid,
                            new BoxView
                            {
                                 Style =  (Style)Application.Current.Resources["SeparatorLine"]
                            }
                        }
                    };
                })
            };

            var popview = new StackLayout
            {
                Padding = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                        amountflex,
                        descflex,
                        CNDFrame,
                        collectionView
                    }
            };

            // Setting BindingContext to this page makes the page's visibility properties reach
            // every header label; since background taps do not close it, the close image is the
            // dismissal route built here.
            var contentPopPageView = new PopupPage
            {
                BindingContext = this,
                Content = new Frame
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                           creditnotenolayout,
                           new BoxView
                           {
                                Style =  (Style)Application.Current.Resources["Line"]
                           },
                           popview
                        }
                    },
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 5,
                    Margin = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                },
                CloseWhenBackgroundIsClicked = false
            };

            // Awaiting the push returns once the popup is shown, not when it is closed, so the
            // lines below run while it is still open.
            await PopupNavigation.Instance.PushAsync(contentPopPageView, false);

            // Clearing the selection lets the same row be tapped again; it may re-raise
            // SelectionChanged, which the still-true flag turns away.
            creditnotedetail_collectionView.SelectedItem = null;
            // Reset only after the selection is cleared, so the next real tap is handled normally.
            IsTappedCreditnoteDetailListRow = false;
        }
    }
}
