/*
 * Builds the shell's header view in code and returns it as a two-row grid. The top row holds a
 * version label, a centred white logo frame, and a right-hand column with a status icon plus
 * birthday and unread-chat badges. The bottom row shows user, branch, warehouse and account names
 * and a trial countdown. Every changing value is a binding by property name, so it resolves
 * against whatever binding context the grid ends up with. Colours and styles come through
 * FindResource, and both badge taps call handlers on the owning shell through root, so root must
 * be set before LoadDataTemplate runs.
 */
using Xamarin.Forms;

namespace RalriVio
{
	public partial class AppShell : Shell
	{
		private sealed partial class HeaderDataTemplate
		{
			/// <summary>
			/// Owning shell, used both for resource lookup and as the target of the two tap
			/// handlers; if it is null, the first FindResource call throws.
			/// </summary>
			internal AppShell root;

			/// <summary>
			/// Creates a new element tree on every call with nothing cached, so each returned grid
			/// has its own controls and its own tap subscriptions to root.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var layoutGrid = new Grid
				{
					BackgroundColor = (Color)FindResource("Primary"),
					RowSpacing = 0.0,
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0)
				};
				// The top row is fixed at 60 units for the version, logo and icons, and the second
				// row takes whatever height remains for the user details.
				layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
				layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var topGrid = new Grid
				{
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0),
					RowSpacing = 0.0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetRow(topGrid, 0);
				// Both outer columns are fixed at 100 units so the logo column stays centred; on a
				// 320-unit-wide header the middle column gets 120.
				topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
				topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

				var versionLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumn(versionLayout, 0);
				var versionLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Start,
					TextColor = Color.White,
					FontSize = 12.0,
					Margin = new Thickness(5.0)
				};
				versionLabel.SetBinding(Label.TextProperty, "VersionNo");
				versionLayout.Children.Add(versionLabel);
				topGrid.Children.Add(versionLayout);

				// The negative top margin of 20 raises the rounded white frame above the top of
				// its cell, and the image inside has a negative bottom margin of 15.
				var logoFrame = new Frame
				{
					Margin = new Thickness(0.0, -20.0, 0.0, 0.0),
					HorizontalOptions = LayoutOptions.Center,
					WidthRequest = 150.0,
					BackgroundColor = Color.White,
					HasShadow = false,
					CornerRadius = 20f,
					Padding = new Thickness(5.0)
				};
				Grid.SetColumn(logoFrame, 1);
				logoFrame.Content = new Image
				{
					Source = "VALNOTEC_Logo.png",
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0.0, 0.0, 0.0, -15.0)
				};
				topGrid.Children.Add(logoFrame);

				var statusLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumn(statusLayout, 2);
				var statusImage = new Image
				{
					HorizontalOptions = LayoutOptions.End,
					WidthRequest = 15.0,
					HeightRequest = 15.0,
					Margin = new Thickness(5.0)
				};
				// Both the icon source and the version text above are bound, so they change when
				// the bound properties raise change notifications.
				statusImage.SetBinding(Image.SourceProperty, "ImgSource");
				statusLayout.Children.Add(statusImage);

				// Goes under the status image inside the vertical statusLayout and hugs the right
				// edge, with 5 units of right padding.
				var notificationLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.End,
					HeightRequest = 30.0,
					Padding = new Thickness(0.0, 0.0, 5.0, 0.0)
				};

				var birthdayLayout = new StackLayout
				{
					Padding = new Thickness(0.0, 5.0, 0.0, 0.0),
					HeightRequest = 30.0,
					Spacing = 0.0
				};
				// Hides the gift icon, its count badge and its tap area together when
				// IsShowBirthdayCusCount is false.
				birthdayLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowBirthdayCusCount");
				var birthdayTap = new TapGestureRecognizer();
				// The handler lives on the shell, so the shell holds the reaction to the tap while
				// this template only wires it up.
				birthdayTap.Tapped += root.BirthdayCustomer_Tapped;
				birthdayLayout.GestureRecognizers.Add(birthdayTap);
				birthdayLayout.Children.Add(new Image
				{
					Source = "giftbox.png",
					WidthRequest = 20.0,
					HeightRequest = 20.0,
					HorizontalOptions = LayoutOptions.Start
				});
				// The top margin of -27 pulls this 16×16 frame up over the 20-unit icon above it,
				// and the left margin of 10 shifts it onto the icon's right half. A corner radius
				// of 8, half of 16, turns it into a circle.
				var birthdayBadge = new Frame
				{
					Margin = new Thickness(10.0, -27.0, 0.0, 0.0),
					HeightRequest = 16.0,
					WidthRequest = 16.0,
					CornerRadius = 8f,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					Padding = new Thickness(0.0),
					BackgroundColor = Color.FromHex("#EA2F2F")
				};
				var birthdayCountLabel = new Label
				{
					Padding = new Thickness(0.0, 1.0, 0.0, 0.0),
					FontSize = 10.0,
					TextColor = Color.White,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				birthdayCountLabel.SetBinding(Label.TextProperty, "BirthdayCusCount");
				birthdayBadge.Content = birthdayCountLabel;
				birthdayLayout.Children.Add(birthdayBadge);
				notificationLayout.Children.Add(birthdayLayout);

				// Repeats the birthday block with chat bindings and handler; the extra 10 units of
				// left padding keep the two icons apart in the horizontal row.
				var chatLayout = new StackLayout
				{
					Padding = new Thickness(10.0, 5.0, 0.0, 0.0),
					HeightRequest = 30.0,
					Spacing = 0.0
				};
				chatLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowUnseenCount");
				var chatTap = new TapGestureRecognizer();
				chatTap.Tapped += root.ChatUnseen_Tapped;
				chatLayout.GestureRecognizers.Add(chatTap);
				chatLayout.Children.Add(new Image
				{
					Source = "message_noti.png",
					WidthRequest = 20.0,
					HeightRequest = 20.0,
					HorizontalOptions = LayoutOptions.Start
				});
				var chatBadge = new Frame
				{
					Margin = new Thickness(10.0, -27.0, 0.0, 0.0),
					HeightRequest = 16.0,
					WidthRequest = 16.0,
					CornerRadius = 8f,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					Padding = new Thickness(0.0),
					BackgroundColor = Color.FromHex("#EA2F2F")
				};
				var unseenCountLabel = new Label
				{
					Padding = new Thickness(0.0, 1.0, 0.0, 0.0),
					FontSize = 10.0,
					TextColor = Color.White,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				unseenCountLabel.SetBinding(Label.TextProperty, "UnseenCount");
				chatBadge.Content = unseenCountLabel;
				chatLayout.Children.Add(chatBadge);
				notificationLayout.Children.Add(chatLayout);

				statusLayout.Children.Add(notificationLayout);
				topGrid.Children.Add(statusLayout);
				layoutGrid.Children.Add(topGrid);

				var infoLayout = new StackLayout
				{
					Margin = new Thickness(0.0, 5.0, 0.0, 5.0),
					Spacing = 0.0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetRow(infoLayout, 1);

				var userLayout = new StackLayout
				{
					Padding = new Thickness(0.0),
					Spacing = 0.0
				};
				// The margin comes from the bound Thickness property, so the binding context
				// decides where the name block sits.
				userLayout.SetBinding(View.MarginProperty, "Thickness");

				var userNameLabel = new Label
				{
					Margin = new Thickness(0.0, 0.0, 0.0, -2.0),
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.White,
					Style = (Style)FindResource("BoldTextStyle"),
					FontSize = 15.0
				};
				userNameLabel.SetBinding(Label.TextProperty, "UserName");
				userLayout.Children.Add(userNameLabel);

				var branchLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.White,
					Style = (Style)FindResource("BoldTextStyle"),
					FontSize = 14.0
				};
				branchLabel.SetBinding(Label.TextProperty, "BranchBusinessName");
				userLayout.Children.Add(branchLabel);

				var warehouseLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.White,
					Style = (Style)FindResource("BoldTextStyle"),
					FontSize = 14.0
				};
				warehouseLabel.SetBinding(Label.TextProperty, "WarehouseName");
				userLayout.Children.Add(warehouseLabel);

				var accountLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.White,
					Style = (Style)FindResource("BoldTextStyle"),
					FontSize = 14.0
				};
				accountLabel.SetBinding(Label.TextProperty, "AccountName");
				userLayout.Children.Add(accountLabel);

				infoLayout.Children.Add(userLayout);

				var trialLayout = new StackLayout
				{
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0),
					Spacing = 0.0,
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				trialLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleRemainDaysLabel");

				var remainDaysLabel = new Label
				{
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0),
					TextColor = Color.Red
				};
				// The format string wraps the bound value, so a RemainDays of 14 shows as "Trial :
				// 14"; the whole row is hidden when IsVisibleRemainDaysLabel is false.
				remainDaysLabel.SetBinding(Label.TextProperty, new Binding("RemainDays", stringFormat: "Trial : {0}"));
				trialLayout.Children.Add(remainDaysLabel);

				var daysRemainLabel = new Label
				{
					TextColor = Color.Red,
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0)
				};
				// Sits directly after the count in the same horizontal row, with no spacing,
				// margin or padding between the two labels.
				daysRemainLabel.SetBinding(Label.TextProperty, "DaysRemainString");
				trialLayout.Children.Add(daysRemainLabel);

				infoLayout.Children.Add(trialLayout);
				layoutGrid.Children.Add(infoLayout);

				return layoutGrid;
			}

			/// <summary>
			/// Looks a key up in the shell's own resources first and falls back to the
			/// application-wide dictionary. The caller's cast requires the stored value to have the
			/// expected type, Color or Style.
			/// </summary>
			private object FindResource(string key)
			{
				// Checks Resources for null first, so a shell with no resource dictionary goes
				// straight to the application-level lookup.
				if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
					return value;
				return Application.Current.Resources[key];
			}
		}
	}
}
