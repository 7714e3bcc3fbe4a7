/*
 * Builds the sale-target popup for the selected customer, a full-screen image preview popup, and
 * the page's load-on-appear logic. OpenSaleTargetPopup reads viewModel.SaleTargetAward, works out
 * how much is still to be sold, and builds one of two sections. One is a "will get" section when
 * there is no award yet but a next award exists. The other is a "won" section when an award
 * exists, with an optional next-level block. Every section is shown through Rg.Plugins.Popup.
 * Attachment icons in those sections call OpenZoomableImagePopup, which uses the
 * IsTappedAwardImage flag to ignore repeated taps while a push is running. OnAppearing restores
 * the customer and filters from stored filter data, then loads data on the first appearance or
 * when the shared refresh flag asks for it.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardPage : ContentPage
    {
        private async Task OpenSaleTargetPopup()
        {
            // Stays 0 when both award and next_award are null, so target then becomes the negative
            // sold amount (or 0) and the award styling is used.
            decimal currentTargetAmount = 0;

            // The amount to compare against is the next award's threshold while nothing is won
            // yet, otherwise the won award's threshold. Example: award null,
            // next_award.sale_amount 5000, actual_sold_amount 3200 gives target 1800.
            if (viewModel.SaleTargetAward.award == null && viewModel.SaleTargetAward.next_award != null)
            {
                currentTargetAmount = viewModel.SaleTargetAward.next_award.sale_amount;
            }
            else if (viewModel.SaleTargetAward.award != null)
            {
                currentTargetAmount = viewModel.SaleTargetAward.award.sale_amount;
            }

            // Positive means still short of the threshold, zero or negative means reached.
            // Example: award.sale_amount 5000 and actual 5400 give -400.
            decimal target = currentTargetAmount - viewModel.SaleTargetAward.actual_sold_amount;

            // IsTarget and IsAward are exact complements, so exactly one styling branch below
            // runs. They also drive IsVisible on the section wrappers.
            bool IsTarget = target > 0;
            bool IsAward = target <= 0;
            string imgurl = "";
            Thickness closeImgMargin = 0;
            Thickness popupMargin = 0;

            if (IsTarget)
            {
                imgurl = "target.png";
                // The negative top margin and equal positive bottom margin lift the icon upward
                // without changing its total height. popupMargin then pads the scroll content by a
                // matching amount: 15 with a 55 lift for the target icon, 45 with a 30 lift for
                // the award icon.
                closeImgMargin = new Thickness(0, -55, 0, 55);
                popupMargin = new Thickness(0, 15, 0, 0);
            }
            else if (IsAward)
            {
                imgurl = "award.png";
                closeImgMargin = new Thickness(0, -30, 0, 30);
                popupMargin = new Thickness(0, 45, 0, 0);
            }

            // This image is added to popupSubLayout after the frame, so it shares the grid cell
            // and is drawn on top of the popup frame.
            var img = new StackLayout
            {
                Children =
                {
                    new Image{
                        Source= imgurl,
                    }
                },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 100,
                Margin = closeImgMargin
            };

            var closebtn = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };
            // Pops the topmost popup with animation, which is this popup while it is in front.
            closebtn.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                })
            });

            var header = new StackLayout
            {
                Children =
                {
                    closebtn
                }
            };

            var inside_content = new StackLayout();

            // Same condition as the amount selection above. If actual sales already meet
            // next_award.sale_amount, IsTarget is false and this wrapper is built but hidden.
            if (viewModel.SaleTargetAward.award == null && viewModel.SaleTargetAward.next_award != null)
            {
                var label1 = new Label
                {
                    Text = $"{viewModel.SelectedCustomer.name} will get",
                    Style = (Style)Resources["SaleTargetNormalStyle"]
                };
                var label2 = new Label
                {
                    Text = $"{viewModel.SaleTargetAward.next_award.award}",
                    Style = (Style)Resources["SaleTargetNameStyle"]
                };
                var label3 = new Label
                {
                    Text = $"at Purchase Amount",
                    Style = (Style)Resources["SaleTargetNormalStyle"],
                    TextColor = Color.DarkGray
                };
                // SpDecFormat is a composite format string taking one argument, applied to the
                // threshold amount.
                var label4 = new Label
                {
                    Text = string.Format(Globals.Options.options.SpDecFormat, viewModel.SaleTargetAward.next_award.sale_amount),
                    Style = (Style)Resources["SaleTargetNormalStyle"],
                    TextColor = Color.DarkGray
                };
                var btn_preview_next_award_img = new StackLayout
                {
                    Children =
                    {
                        new IconView
                        {
                            Source = "attach.png",
                            Foreground = (Color)Application.Current.Resources["Primary"],
                            WidthRequest = 30,
                            HeightRequest = 30
                        }
                    },
                    Style = (Style)Resources["SaleTargetAwardImageLayoutStyle"]
                };
                // The image URL is read from the view model at tap time, not when the popup is
                // built.
                var next_award_img_tapped_event = new TapGestureRecognizer();
                next_award_img_tapped_event.Tapped += async (s, e) =>
                {
                    await OpenZoomableImagePopup(viewModel.SaleTargetAward.next_award.imgurl);
                };

                btn_preview_next_award_img.GestureRecognizers.Add(next_award_img_tapped_event);

                var next_award_top_part = new Frame
                {
                    Content = new Label
                    {
                        Text = $"It is need only",
                        Style = (Style)Resources["SaleTargetAwardStyle"]
                    },
                    Style = (Style)Resources["SaleTargetAwardFrameStyle"],

                };

                var next_award_bottom_part = new Frame
                {
                    Content = new Label
                    {
                        Text = string.Format(Globals.Options.options.SpDecFormat, target),
                        Style = (Style)Resources["SaleTargetAwardValueStyle"]
                    },
                    Style = (Style)Resources["SaleTargetAwardValueFrameStyle"],
                };

                // No row or column is set, so every child lands in cell (0,0) and overlaps the
                // others. Adding order matters: the value frame first, then the optional icon,
                // then the label frame, which is drawn above the rest.
                var award_grid = new Grid
                {
                    Margin = new Thickness(0, 15, 0, 5),

                };
                award_grid.Children.Add(next_award_bottom_part);
                // The icon, and with it the tap handler, is only added when the award has a
                // non-blank image URL. With an icon, the bottom margin grows from 5 to 15.
                if (!string.IsNullOrWhiteSpace(viewModel.SaleTargetAward.next_award.imgurl))
                {
                    award_grid.Margin = new Thickness(0, 15, 0, 15);
                    award_grid.Children.Add(btn_preview_next_award_img);
                }
                award_grid.Children.Add(next_award_top_part);

                var current_target_wrapper = new StackLayout
                {
                    Children =
                        {
                            label1,
                            label2,
                            label3,
                            label4,
                            award_grid
                        },
                    IsVisible = IsTarget,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                inside_content.Children.Add(current_target_wrapper);
            }
            // This is a separate if, not an else. It runs whenever an award exists, whether or not
            // next_award is set. Its wrapper is visible only when IsAward holds, meaning sales
            // reach award.sale_amount.
            if (viewModel.SaleTargetAward.award != null)
            {
                var label1 = new Label
                {
                    Text = $"{viewModel.SelectedCustomer.name}'ve won",
                    Style = (Style)Resources["SaleTargetNormalStyle"],
                };
                var label2 = new Label
                {
                    Text = $"{viewModel.SaleTargetAward.target_name}",
                    Style = (Style)Resources["SaleTargetNameStyle"],
                };
                var label3 = new Label
                {
                    Text = $"at Purchase Amount",
                    Style = (Style)Resources["SaleTargetNormalStyle"],
                    TextColor = Color.DarkGray
                };
                // Shows the actual sold amount here, whereas the "will get" section shows the
                // award's threshold.
                var label4 = new Label
                {
                    Text = string.Format(Globals.Options.options.SpDecFormat, viewModel.SaleTargetAward.actual_sold_amount),
                    Style = (Style)Resources["SaleTargetNormalStyle"],
                    TextColor = Color.DarkGray,
                };
                var btn_preview_award_img = new StackLayout
                {
                    Children =
                    {
                        new IconView
                        {
                            Source = "attach.png",
                            Foreground = (Color)Application.Current.Resources["Primary"],
                            WidthRequest = 30,
                            HeightRequest = 30
                        }
                    },
                    Style = (Style)Resources["SaleTargetAwardImageLayoutStyle"]
                };
                // Captures the won award's image URL at tap time, separate from the next-award
                // handler below.
                var award_img_tapped_event = new TapGestureRecognizer();
                award_img_tapped_event.Tapped += async (s, e) =>
                {
                    await OpenZoomableImagePopup(viewModel.SaleTargetAward.award.imgurl);
                };
                btn_preview_award_img.GestureRecognizers.Add(award_img_tapped_event);

                var award_top_part = new Frame
                {
                    Content = new Label
                    {
                        Text = $"Award",
                        Style = (Style)Resources["SaleTargetAwardStyle"]
                    },
                    Style = (Style)Resources["SaleTargetAwardFrameStyle"],

                };

                var award_bottom_part = new Frame
                {
                    Content = new Label
                    {
                        Text = $"{viewModel.SaleTargetAward.award.award}",
                        Style = (Style)Resources["SaleTargetAwardValueStyle"]
                    },
                    Style = (Style)Resources["SaleTargetAwardValueFrameStyle"],
                };

                // Same overlapping single-cell layout as the next-award grid: value frame first,
                // optional icon, then label frame.
                var award_grid = new Grid
                {
                    Margin = new Thickness(0, 15, 0, 5),

                };
                award_grid.Children.Add(award_bottom_part);
                if (!string.IsNullOrWhiteSpace(viewModel.SaleTargetAward.award.imgurl))
                {
                    award_grid.Margin = new Thickness(0, 15, 0, 15);
                    award_grid.Children.Add(btn_preview_award_img);
                }
                award_grid.Children.Add(award_top_part);

                var current_target_wrapper = new StackLayout
                {
                    Children =
                        {
                            label1,
                            label2,
                            label3,
                            label4,
                            award_grid
                        },
                    IsVisible = IsAward,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The next-level block is appended to the same wrapper, so it shares the IsAward
                // visibility rather than having its own.
                if (viewModel.SaleTargetAward.next_award != null)
                {
                    var label5 = new Label
                    {
                        Text = $"------------------------------------------------",
                        Style = (Style)Resources["SaleTargetNormalStyle"],
                        TextColor = (Color)Application.Current.Resources["Primary"]
                    };
                    var label6 = new Label
                    {
                        Text = $"Next level is",
                        Style = (Style)Resources["SaleTargetNormalStyle"],
                    };
                    var label7 = new Label
                    {
                        Text = $"{viewModel.SaleTargetAward.next_award.award}",
                        Style = (Style)Resources["SaleTargetNameStyle"],
                        FontSize = 20
                    };
                    var btn_preview_next_award_img = new StackLayout
                    {
                        Children =
                    {
                        new IconView
                        {
                            Source = "attach.png",
                            Foreground = (Color)Application.Current.Resources["Primary"],
                            WidthRequest = 30,
                            HeightRequest = 30
                        }
                    },
                        Style = (Style)Resources["SaleTargetAwardImageLayoutStyle"]
                    };
                    var next_award_img_tapped_event = new TapGestureRecognizer();
                    next_award_img_tapped_event.Tapped += async (s, e) =>
                    {
                        await OpenZoomableImagePopup(viewModel.SaleTargetAward.next_award.imgurl);
                    };

                    btn_preview_next_award_img.GestureRecognizers.Add(next_award_img_tapped_event);

                    var next_award_top_part = new Frame
                    {
                        Content = new Label
                        {
                            Text = $"It is need only",
                            Style = (Style)Resources["SaleTargetAwardStyle"]
                        },
                        Style = (Style)Resources["SaleTargetAwardFrameStyle"],

                    };

                    // The remaining amount is computed directly against next_award, not taken from
                    // target, which was based on the won award. Example: next threshold 8000 and
                    // actual 5400 show 2600.
                    var next_award_bottom_part = new Frame
                    {
                        Content = new Label
                        {
                            Text = string.Format(Globals.Options.options.SpDecFormat, viewModel.SaleTargetAward.next_award.sale_amount - viewModel.SaleTargetAward.actual_sold_amount),
                            Style = (Style)Resources["SaleTargetAwardValueStyle"]
                        },
                        Style = (Style)Resources["SaleTargetAwardValueFrameStyle"],
                    };

                    var next_award_grid = new Grid
                    {
                        Margin = new Thickness(0, 15, 0, 5),

                    };
                    next_award_grid.Children.Add(next_award_bottom_part);
                    // The attachment icon again appears only for a non-blank next-award image URL.
                    if (!string.IsNullOrWhiteSpace(viewModel.SaleTargetAward.next_award.imgurl))
                    {
                        next_award_grid.Margin = new Thickness(0, 15, 0, 15);
                        next_award_grid.Children.Add(btn_preview_next_award_img);
                    }
                    next_award_grid.Children.Add(next_award_top_part);
                    current_target_wrapper.Children.Add(label5);
                    current_target_wrapper.Children.Add(label6);
                    current_target_wrapper.Children.Add(label7);
                    current_target_wrapper.Children.Add(next_award_grid);
                }

                inside_content.Children.Add(current_target_wrapper);
            }

            // Padding uses popupMargin so the content starts below the part of the icon that
            // overlaps the frame.
            var box_content = new ScrollView
            {
                Content = inside_content,
                Padding = popupMargin
            };

            var popupLayout = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        header,
                        box_content
                    },
                    Spacing = 0
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                CornerRadius = 30,
                IsClippedToBounds = true
            };

            // A single fixed 300-unit column sets the popup width. The grid centers itself on the
            // popup page.
            var popupSubLayout = new Grid
            {
                Children = { popupLayout },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = 300
                    }
                }
            };

            popupSubLayout.Children.Add(img);

            // Background taps do not close this popup, so the close image is the way to dismiss
            // it.
            var popupPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        popupSubLayout
                    }
                },
                CloseWhenBackgroundIsClicked = false
            };
            popupPage.Appearing += async (s, e) =>
            {
                await Task.Delay(100);
            };
            popupPage.BackgroundClicked += (s, e) =>
            {
            };

            // Pushed without animation, while the close button pops with animation.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, false);
        }

        /// <summary>
        /// Shows imgurl on a black full-screen frame with a back icon, wrapping the image in
        /// PinchToZoomContainer. It returns once the push finishes, not when the user closes the
        /// preview.
        /// </summary>
        private async Task OpenZoomableImagePopup(string imgurl)
        {
            // Ignores a second tap while an earlier call is still pushing its popup, which
            // prevents stacking two previews.
            if (IsTappedAwardImage)
            {
                return;
            }

            IsTappedAwardImage = true;

            var closebtn = new IconView
            {
                Foreground = Color.White,
                Source = "back.png",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            // Pops the top popup, which is this preview while it is shown.
            var closeTapped = new TapGestureRecognizer();
            closeTapped.Tapped += async (s, e) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            };
            closebtn.GestureRecognizers.Add(closeTapped);

            // AspectFit keeps the whole image visible and unstretched inside the available area.
            var imgPreview = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = imgurl,
            };

            var canvas_view = new PinchToZoomContainer { Content = imgPreview };

            var canvas = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    canvas_view
                }
            };

            var layout = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        closebtn,
                        canvas
                    },
                    Spacing = 10
                },
                BackgroundColor = Color.Black,
                Padding = 10,
                CornerRadius = 0
            };

            // The binding context is the page itself, so any bindings inside resolve against page
            // members.
            var popupPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = layout,
                BindingContext = this
            };

            // Only the back icon closes the preview.
            popupPage.CloseWhenBackgroundIsClicked = false;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, false);
            // The flag is cleared as soon as PushAsync completes. After that, later taps are
            // allowed again even though the preview is still showing. If PushAsync throws, the
            // flag stays set.
            IsTappedAwardImage = false;
        }
        /// <summary>
        /// Runs on every appearance as async void. Any exception from loading is caught below and
        /// shown in an error dialog instead of escaping.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Chained assignment that centers the text in both date pickers' entries.
            mpActivityDate.entry.HorizontalTextAlignment = mpWarrantyDate.entry.HorizontalTextAlignment = TextAlignment.Center;
            try
            {
                // Stored filter data is only consulted when no CustomerId is already set, so an
                // existing id is kept.
                if (string.IsNullOrWhiteSpace(CustomerId))
                {
                    var filterData = await DataAccess.FilterField.GetWithChildAsync();
                    if (filterData != null)
                    {
                        // Checks the loaded customer object but takes the id from customerid.
                        // Without a linked customer, the id is left empty.
                        if (filterData.customer != null)
                        {
                            CustomerId = filterData.customerid.ToString();
                        }
                        else
                        {
                            CustomerId = "";
                        }

                        // Dates and currency are restored only when stored filter data exists.
                        // Otherwise the view model keeps its current values.
                        viewModel.SelectedlsDate = filterData.sdate;
                        viewModel.SelectedleDate = filterData.edate;
                        viewModel.SelectedCurrency = filterData.currency;
                    }
                    else
                    {
                        CustomerId = "";
                    }
                }

                // After the first successful load, later appearances skip reloading unless another
                // part of the app has set the refresh flag.
                if (isInitialized && !ShouldRefresh.IsShouldRefreshDataInCustomerDashboard)
                {
                    return;
                }

                await viewModel.GetData();

                // Re-selects the customer by id from the reloaded list, so SelectedCustomer points
                // at an item of the new list. FirstOrDefault yields null if that customer is no
                // longer present.
                if (isInitialized && ShouldRefresh.IsShouldRefreshDataInCustomerDashboard && viewModel.SelectedCustomer != null)
                {
                    viewModel.SelectedCustomer = viewModel.DataCustomerList.FirstOrDefault(d => d.customerid == viewModel.SelectedCustomer.customerid);
                }

                // These run only after GetData succeeds. A failed load leaves isInitialized and
                // the refresh flag unchanged, so the next appearance tries again.
                isInitialized = true;
                ShouldRefresh.IsShouldRefreshDataInCustomerDashboard = false;
            }
            catch (Exception ex)
            {
                // Only the exception message is shown to the user.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
