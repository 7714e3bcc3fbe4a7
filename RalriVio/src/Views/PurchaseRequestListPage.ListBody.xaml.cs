/*
 * Builds the purchase request page's list body and detail header in code. InitializeBody makes a
 * single-selection CollectionView whose item template lays out each request in a three-row grid.
 * It binds the list to DataList and wraps it in a RefreshView tied to the view model's load
 * command and busy flag. InitializeDetailHeader builds a five-column header row inside a styled
 * frame. Both reuse the class's cold column definition, and they place their results in bodyLayout
 * and itemViewHeaderLayout, which must exist before either method runs.
 */
using RalriVio.Globals;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Helpers;
using RalriVio.Controls;

namespace RalriVio.Views
{
	public partial class PurchaseRequestListPage : ContentPage
	{
		void InitializeBody()
		{
			#region Collection
			collectionView = new CollectionView
			{
				SelectionMode = SelectionMode.Single,
				ItemTemplate = new DataTemplate(() =>
				{
					#region Label
					// The template lambda runs once per realized item, so each row gets its own
					// fresh set of labels bound to that item's properties.
					Label pr_no = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.TailTruncation
					};
					pr_no.SetBinding(Label.TextProperty, "pr_no");

					Label date = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.TailTruncation
					};
					// The stringFormat applies Variables.DateTimeFormat to the bound prdate value
					// before it is displayed.
					date.SetBinding(Label.TextProperty, "prdate", stringFormat: Variables.DateTimeFormat);

					Label approve_date = new HideEmptyLabel
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.TailTruncation
					};
					approve_date.SetBinding(Label.TextProperty, "adate");

					Label requestby_name = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.TailTruncation
					};
					requestby_name.SetBinding(Label.TextProperty, "requestby_name");

					Label remark = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.TailTruncation
					};
                    remark.SetBinding(Label.TextProperty, "remark");
					// Inside the template the BindingContext is the item itself, so the binding's
					// source is set to collectionView. That lets the path reach the page's view
					// model through BindingContext. The lambda reads collectionView only when rows
					// are created, which is after the field has been assigned.
					remark.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));
                    #endregion
                    #region Grid
                    Grid grid = new Grid
					{
						Padding = 10,
						ColumnSpacing = 0,
						RowSpacing = 0
					};
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					// The first two columns share the star space 1.5:1, so 250 units of leftover
					// width become 150 for the number column and 100 for the requester column.
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					grid.ColumnDefinitions.Add(cold);
					// Column 0 stacks the number, the date and the approval date in its three
					// rows, while the requester and the remark sit only in row 0 of their columns.
					grid.Children.Add(pr_no, 0, 0);
					grid.Children.Add(date, 0, 1);
					grid.Children.Add(approve_date, 0, 2);
					grid.Children.Add(requestby_name, 1, 0);
					grid.Children.Add(remark, 2, 0);
					#endregion
					BoxView boxView = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
					// The BoxView sits under the grid and acts as a separator line between rows.
					return new StackLayout { Padding = 0, Spacing = 0, Children = { grid, boxView } };
				})
			};
			collectionView.SetBinding(CollectionView.ItemsSourceProperty, "DataList");
			collectionView.SelectionChanged += CollectionView_SelectionChanged;
			RefreshView refreshView = new RefreshView
			{
				Content = collectionView
			};
			refreshView.SetBinding(RefreshView.CommandProperty, nameof(PurchaseRequestViewModel.LoadItemsCommand));
			// TwoWay lets the pull gesture set IsBusy to true, and the spinner stops only when the
			// view model sets IsBusy back to false.
			refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(PurchaseRequestViewModel.IsBusy), BindingMode.TwoWay);
			bodyLayout.Children.Add(refreshView);
			#endregion
		}
		void InitializeDetailHeader()
		{
			#region Label
			Label item = new Label
			{
				Text = AppResources.Item,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Start
			};

			Label requestNo = new Label
			{
				Text = "Requisition",
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Start

			};

			Label request = new Label
			{
				Text = AppResources.RequestBy,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Start

			};
			// The header is not templated, so the binding resolves directly against the page's
			// BindingContext.
			request.SetBinding(IsVisibleProperty, nameof(PurchaseRequestViewModel.IsVisibleTabletLabel));

			Label group = new Label
			{
				Text = AppResources.Group + "/" + AppResources.SubGroup,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Start
			};
			group.SetBinding(IsVisibleProperty, nameof(PurchaseRequestViewModel.IsVisibleTabletLabel));
			
			Label balance = new Label
			{
				Text = AppResources.Qty,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.End
			};
			#endregion
			#region Grid
			Grid grid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(10, 10, 10, 5)
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
			// group_cold sizes column 1, which holds the combined group/subgroup caption.
			grid.ColumnDefinitions.Add(group_cold);
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(cold);
            // The quantity column has a fixed width of 70, and its caption is end-aligned so it
            // lines up on the right.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
            grid.Children.Add(item, 0, 0);
			grid.Children.Add(group, 1, 0);
			grid.Children.Add(requestNo, 2, 0);
			grid.Children.Add(request, 3, 0);
			grid.Children.Add(balance, 4, 0);
			#endregion
			// The grid is placed in a StackLayout inside a frame styled with HFrame, and that
			// frame is added to itemViewHeaderLayout.
			Frame frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"],
				Content = new StackLayout { Children = { grid } }
			};
			itemViewHeaderLayout.Children.Add(frame);
		}
	}
}
