/*
 * When a credit note is chosen in the page's credit note list, its detail lines are grouped by
 * description and each group is totalled. A modal popup built entirely in code then shows the
 * note's header fields above those group rows. The groups go into the shared page collection
 * CreditNoteDetailGroupByList, which becomes the ItemsSource of a freshly created
 * creditnotedetail_collectionView field whose own selection handler lives elsewhere in the class.
 * The IsTappedCreditnoteListRow flag is raised before the popup is pushed and lowered after the
 * list selection is cleared, so selection events raised in between are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Helpers;
using AppResources = RalriVio.Resources.AppResources;
using Rg.Plugins.Popup.Pages;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {
        #region Events
        /// <summary>
        /// Runs on every selection change of the credit note list, including the empty selection
        /// produced when the list is cleared at the end of this handler.
        /// </summary>
        async void CreditNoteCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Proceeds only when no popup is being opened and the first selected item is a
            // CreditNote, which the pattern binds to SelectedCreditNote; an empty selection fails
            // the Count check and returns here.
            if (!(!this.IsTappedCreditnoteListRow && args.CurrentSelection is IReadOnlyCollection<object> && args.CurrentSelection.Count >= 1 && args.CurrentSelection.First() is CreditNote SelectedCreditNote))
                return;

            // Cleared first so groups from a previously opened note never mix with this one; when
            // the note has no details the list stays empty and the popup shows only the header
            // grid.
            CreditNoteDetailGroupByList.Clear();
            if (SelectedCreditNote.details != null && SelectedCreditNote.details.Length > 0)
            {
                // GroupBy keeps the order in which descriptions first appear; for details A 10, B
                // 5, A 2.5 this yields group A with total 12.5 and group B with total 5, each
                // tagged with the note's cnote_ref_id.
                var CreditNoteDetailGroupBy_list = SelectedCreditNote.details.GroupBy(obj => obj.description, (key, g) => new { key, values = g.Select(v => v.CastObj<CreditNoteDetail>()) })
                .Select(x => (new CreditNoteDetailGroupBy()
                {
                    groupkey = new CreditNoteDetailGroupKey()
                    {
                        description = x.key,
                        creditnote_no = SelectedCreditNote.cnote_ref_id,
                        totalamount = x.values.Sum(v => v.amount)
                    },
                    creditNoteDetails = x.values
                }));

                CreditNoteDetailGroupByList.AddRange(CreditNoteDetailGroupBy_list, NotifyCollectionChangedAction.Add);
            }

            // Set before any await so that further selection events raised while the popup is
            // built and pushed are rejected by the guard.
            IsTappedCreditnoteListRow = true;
            BoxView line1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            BoxView line2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            Image closeSignImg = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };
            TapGestureRecognizer closeTapGestureRecognizer = new TapGestureRecognizer();
            // The close image is the shown way to dismiss the popup, because background taps are
            // disabled below; it pops whichever popup is on top.
            closeTapGestureRecognizer.Tapped += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };
            closeSignImg.GestureRecognizers.Add(closeTapGestureRecognizer);
            StackLayout titleStack = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
            {
                new Label{Text = AppResources.CreditNoteDetails ,FontSize=18,Style=(Style)Application.Current.Resources["BoldTextStyle"]},
                closeSignImg
            }
            };
            var label_refID = new Label { Text = AppResources.RefID, Style = (Style)Application.Current.Resources["ReadOnlyTitleStyle"], FontAttributes = FontAttributes.Bold };
            var label_refIDValue = new Label { Text = SelectedCreditNote.cnote_ref_id, Style = (Style)Application.Current.Resources["TextStyle"] };
            var label_date = new Label { Text = AppResources.Date, Style = (Style)Application.Current.Resources["ReadOnlyTitleStyle"] };
            // The creation date is rendered through the app-wide Variables.DateTimeFormat pattern
            // rather than a culture default.
            var label_dateValue = new Label { Text = string.Format(Variables.DateTimeFormat, SelectedCreditNote.createdate), Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16 };
            var label_noteValue = new Label { Text = AppResources.Note, Style = (Style)Application.Current.Resources["ReadOnlyTitleStyle"] };
            var label_noteValueValue = new Label { Text = SelectedCreditNote.note, Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16, LineBreakMode = LineBreakMode.CharacterWrap };
            var label_total_amount = new Label { Text = AppResources.TotalAmount, Style = (Style)Application.Current.Resources["ReadOnlyTitleStyle"] };
            // The total is rounded to the decimal places of the default currency, not to any
            // currency stored on the note itself.
            var label_total_amountValue = new Label { Text = Functions.GetNumberFormattedString(SelectedCreditNote.total_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId)), Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16 };
            // The 0.7 to 1 star ratio gives the caption column 0.7 / 1.7, about 41 percent of the
            // width, and the value column the rest; four auto rows hold the four caption and value
            // pairs.
            Grid grid = new Grid()
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition() { Height = GridLength.Auto },
                        new RowDefinition() { Height = GridLength.Auto }
                    },
                RowSpacing = 15,
                ColumnSpacing = 0
            };
            grid.Children.Add(label_refID, 0, 0);
            grid.Children.Add(label_refIDValue, 1, 0);
            grid.Children.Add(label_date, 0, 1);
            grid.Children.Add(label_dateValue, 1, 1);
            grid.Children.Add(label_noteValue, 0, 2);
            grid.Children.Add(label_noteValueValue, 1, 2);
            grid.Children.Add(label_total_amount, 0, 3);
            grid.Children.Add(label_total_amountValue, 1, 3);

            var detail_label_description = new Label { Text = AppResources.Description, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var detail_label_amount = new Label { Text = AppResources.Amount, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            // Column header row for the detail list, with two equal columns so its captions line
            // up with the two equal columns of each item row below.
            Grid frame_title_grid = new Grid { ColumnSpacing = 5, RowSpacing = 0, BackgroundColor = Color.Transparent, Padding = new Thickness(10, 10, 10, 5), RowDefinitions = { new RowDefinition { Height = GridLength.Auto } }, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } } };
            frame_title_grid.Children.Add(detail_label_description, 0, 0);
            frame_title_grid.Children.Add(detail_label_amount, 1, 0);

            // The frame holds only the column header row; the brace block that follows is a plain
            // scope and is not part of the frame.
            var frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { frame_title_grid } } };
            {
                // A new CollectionView is created for every opened note and stored in the field,
                // so each popup gets a fresh view bound to the shared grouped list.
                this.creditnotedetail_collectionView = new CollectionView
                {
                    SelectionMode = SelectionMode.Single,
                    Margin = new Thickness(0, 0, 0, 10),
                    ItemsSource = CreditNoteDetailGroupByList,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var label2 = new Label
                        {
                            Style = (Style)Application.Current.Resources["TextStyle"],
                            HorizontalTextAlignment = TextAlignment.Start,
                            LineBreakMode = LineBreakMode.CharacterWrap
                        };
                        // Each item is a CreditNoteDetailGroupBy, so bindings reach through
                        // groupkey to the description and the summed total.
                        label2.SetBinding(Label.TextProperty, $"groupkey.description");
                        var label3 = new Label
                        {
                            Style = (Style)Application.Current.Resources["TextStyle"],
                            HorizontalTextAlignment = TextAlignment.End
                        };
                        // The total is bound one way through the string format in
                        // Options.options.SpDecFormat, so the raw decimal never appears
                        // unformatted.
                        label3.SetBinding(Label.TextProperty, $"groupkey.totalamount", BindingMode.Default, null, Options.options.SpDecFormat);

                        var g = new Grid { ColumnSpacing = 5, RowSpacing = 0, Padding = 10, RowDefinitions = { new RowDefinition { Height = GridLength.Auto } }, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } } };
                        g.Children.Add(label2, 0, 0);
                        g.Children.Add(label3, 1, 0);
                        BoxView line = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                        return new StackLayout
                        {
                            Padding = 0,
                            Spacing = 0,
                            Children = { g, line }
                        };
                    })
                };
                // The handler is attached to the new view only, so taps on grouped rows are
                // handled separately from the credit note list.
                this.creditnotedetail_collectionView.SelectionChanged += CreditNoteDetailCollectionView_SelectionChanged;
            }

            StackLayout detailStack = new StackLayout()
            {
                Children =
                {
                    frame,
                    creditnotedetail_collectionView
                }
            };
            StackLayout stack = new StackLayout()
            {
                Padding = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    grid,
                    detailStack
                }
            };

            Frame frameModal = new Frame()
            {
                Content = new StackLayout()
                {
                    Children =
                    {
                        titleStack,
                        line1,
                        stack
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                Margin = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // The page itself is the binding context, and background clicks are turned off so the
            // popup closes only through the close image.
            PopupPage modal = new PopupPage
            {
                Content = frameModal,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            modal.Disappearing += (sd, er) =>
            {
            };
            // Pushed without animation; the handler continues once the push completes, while the
            // popup may still be on screen.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(modal, false);
            // Clearing the selection lets the same note be tapped again, since reselecting an
            // already-selected item raises no change; the resulting empty-selection event is
            // rejected by the guard while the flag is still set.
            collectionView.SelectedItem = null;
            // Lowered last so that the next tap on the credit note list can open another popup.
            IsTappedCreditnoteListRow = false;
        }

        #endregion
    }
}
