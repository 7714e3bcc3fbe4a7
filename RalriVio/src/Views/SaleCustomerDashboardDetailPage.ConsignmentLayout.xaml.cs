/*
 * Builds the consignment view of the customer dashboard page in code. It makes a header row of
 * column titles and a pull-to-refresh list whose rows show, for each item, the opening, consigned,
 * sold, returned and closing quantities. The header grid and every row grid get the same column
 * definition objects, cold and multi_cold, so the title columns and the row columns share widths.
 * The quantity titles follow the page's own IsVisibleTabletLabel property, while each list row
 * binds to one SaleConsignLedgerList entry reached through the page's BindingContext. Each method
 * appends its view to headerLayout or bodyLayout, so every call adds another copy.
 */
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.ViewModels;
using Model;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
	public partial class SaleCustomerDashboardDetailPage : ContentPage
	{
		/// <summary>
		/// Builds the title row only; it holds no data and binds nothing to the view model.
		/// </summary>
		private void InitializeConsignmentHeader()
        {
			// The item title has no visibility binding, so column 0 keeps its title whatever
			// IsVisibleTabletLabel is.
			var itemLabel = new Label
			{
				Text = RalriVio.Resources.AppResources.Item,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Start,
			};
			var openingLabel = new Label
			{
				Text = RalriVio.Resources.AppResources.LedgerOpening,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Center,
			};
			// source: this binds to a property of the page itself, not of its BindingContext, so
			// the view model cannot hide these titles.
			openingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));
			var consignLabel = new Label
			{
				Text = RalriVio.Resources.AppResources.Consign,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Center,
			};
			consignLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));
			var saleLabel = new Label
			{
				Text = RalriVio.Resources.AppResources.ConsignSale,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Center,
			};
			saleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));
			var sale_returnLabel = new Label
			{
				Text = RalriVio.Resources.AppResources.ConsignReturn,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Center,
			};
			sale_returnLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));
			var closingLabel = new Label
			{
				Text = RalriVio.Resources.AppResources.LedgerClosing,
				Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
				HorizontalTextAlignment = TextAlignment.Center,
			};
			closingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

			// Left, top and right padding of 10 with bottom 5 pairs with the row grids' horizontal
			// padding of 10, so titles start at the same x as the row cells.
			var headerGrid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 5,
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(10, 10, 10, 5)
			};
			headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// Column 0 is twice the weight of a plain star column, leaving room for wrapped item
			// names.
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			headerGrid.ColumnDefinitions.Add(cold);
			headerGrid.ColumnDefinitions.Add(cold);
			headerGrid.ColumnDefinitions.Add(cold);
			headerGrid.ColumnDefinitions.Add(cold);
			headerGrid.ColumnDefinitions.Add(cold);
			// The seventh column has no title, because in the rows it carries quantities that have
			// their own captions.
			headerGrid.ColumnDefinitions.Add(multi_cold);

			headerGrid.Children.Add(itemLabel, 0, 0);
			headerGrid.Children.Add(openingLabel, 1, 0);
			headerGrid.Children.Add(consignLabel, 2, 0);
			headerGrid.Children.Add(saleLabel, 3, 0);
			headerGrid.Children.Add(sale_returnLabel, 4, 0);
			headerGrid.Children.Add(closingLabel, 5, 0);

			var frameLayout = new Frame
			{
				Style = (Style)Application.Current.Resources["HFrame"],
				Content = new StackLayout { Children = { headerGrid } }
			};

			headerLayout.Children.Add(frameLayout);
		}

		private void InitializeConsignmentBody()
        {
			// Assigns the collectionView field, so other members of the page reach this list
			// through it.
			collectionView = new CollectionView
			{
				SelectionMode = SelectionMode.Single,
				ItemTemplate = new DataTemplate(() =>
				{
					var itemLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.WordWrap
					};
					// Paths are resolved against each row's own entry, so itemname and the item.*
					// chains must exist on that entry's type.
					itemLabel.SetBinding(Label.TextProperty, "itemname");
					var item_nameLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.WordWrap
					};
					item_nameLabel.SetBinding(Label.TextProperty, "itemname");
					var barcodeLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.WordWrap
					};
					barcodeLabel.SetBinding(Label.TextProperty, "item.item_code");
					var codeLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.WordWrap
					};
					codeLabel.SetBinding(Label.TextProperty, "item.item_code");
					var item_groupLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.WordWrap
					};
					// String.Format("{0}", x) returns x unchanged, so the format becomes the Group
					// resource text, a colon and {0}. A group_name of "Tools" shows that text
					// followed by ": Tools".
					item_groupLabel.SetBinding(Label.TextProperty, "item.item_group.group_name", stringFormat: String.Format("{0}", RalriVio.Resources.AppResources.Group + ": {0}"));
					var item_subgroupLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Start,
						LineBreakMode = LineBreakMode.WordWrap
					};
					item_subgroupLabel.SetBinding(Label.TextProperty, "item.item_subgroup.subgroupname", stringFormat: String.Format("{0}", RalriVio.Resources.AppResources.SubGroup + ": {0}"));
					var openingLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					// QtDecFormat is used as the binding's composite format, so it must contain a
					// {0} placeholder for the quantity.
					openingLabel.SetBinding(Label.TextProperty, "opening", stringFormat: Options.options.QtDecFormat);
					var openingtLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					// The captioned form puts the LedgerOpening text and ": " in front of the same
					// QtDecFormat pattern, so bare and captioned labels format the number
					// identically.
					openingtLabel.SetBinding(Label.TextProperty, "opening", stringFormat: String.Format("{0}", RalriVio.Resources.AppResources.LedgerOpening + ": " + Options.options.QtDecFormat));
					var consignLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					consignLabel.SetBinding(Label.TextProperty, "consign", stringFormat: Options.options.QtDecFormat);
					var consigntLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					consigntLabel.SetBinding(Label.TextProperty, "consign", stringFormat: String.Format("{0}", RalriVio.Resources.AppResources.Consign + ": " + Options.options.QtDecFormat));
					var saleLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					saleLabel.SetBinding(Label.TextProperty, "sale", stringFormat: Options.options.QtDecFormat);
					var saletLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					saletLabel.SetBinding(Label.TextProperty, "sale", stringFormat: String.Format("{0}", RalriVio.Resources.AppResources.ConsignSale + ": " + Options.options.QtDecFormat));
					var sale_returnLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					// The sale return cell binds consign_return, not a sale_return member.
					sale_returnLabel.SetBinding(Label.TextProperty, "consign_return", stringFormat: Options.options.QtDecFormat);
					var sale_returntLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					sale_returntLabel.SetBinding(Label.TextProperty, "consign_return", stringFormat: String.Format("{0}", RalriVio.Resources.AppResources.ConsignReturn + ": " + Options.options.QtDecFormat));
					var closingLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					closingLabel.SetBinding(Label.TextProperty, "closing", stringFormat: Options.options.QtDecFormat);
					var closingtLabel = new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalTextAlignment = TextAlignment.Center,
						LineBreakMode = LineBreakMode.WordWrap
					};
					closingtLabel.SetBinding(Label.TextProperty, "closing", stringFormat: String.Format("{0}", RalriVio.Resources.AppResources.LedgerClosing + ": " + Options.options.QtDecFormat));

					// Grid cells read their sizes from the shared definitions added below, so
					// resizing any of those objects affects every realized row.
					var itemGrid = new Grid
					{
						RowSpacing = 0,
						ColumnSpacing = 5,
						Padding = new Thickness(10, 5, 10, 5),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand
					};
					// Seven rows are used: item_rowd, barcode_rowd, then the same rowd instance
					// five times. Rows 2 to 6 therefore share one height setting.
					itemGrid.RowDefinitions.Add(item_rowd);
					itemGrid.RowDefinitions.Add(barcode_rowd);
					itemGrid.RowDefinitions.Add(rowd);
					itemGrid.RowDefinitions.Add(rowd);
					itemGrid.RowDefinitions.Add(rowd);
					itemGrid.RowDefinitions.Add(rowd);
					itemGrid.RowDefinitions.Add(rowd);
					// Matches the header's column setup, 2 star then cold and multi_cold, so row
					// cells line up under the titles.
					itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
					itemGrid.ColumnDefinitions.Add(cold);
					itemGrid.ColumnDefinitions.Add(cold);
					itemGrid.ColumnDefinitions.Add(cold);
					itemGrid.ColumnDefinitions.Add(cold);
					itemGrid.ColumnDefinitions.Add(cold);
					itemGrid.ColumnDefinitions.Add(multi_cold);
					// Column 0 holds the name in row 0 and the code in row 1, then the name and
					// code again in rows 2 and 3, with group and subgroup in rows 4 and 5.
					itemGrid.Children.Add(itemLabel, 0, 0);
					itemGrid.Children.Add(barcodeLabel, 0, 1);
					itemGrid.Children.Add(item_nameLabel, 0, 2);
					itemGrid.Children.Add(codeLabel, 0, 3);
					itemGrid.Children.Add(item_groupLabel, 0, 4);
					itemGrid.Children.Add(item_subgroupLabel, 0, 5);
					// The bare quantities sit in columns 1 to 5 of row 0, directly under the
					// matching header titles.
					itemGrid.Children.Add(openingLabel, 1, 0);
					itemGrid.Children.Add(consignLabel, 2, 0);
					itemGrid.Children.Add(saleLabel, 3, 0);
					itemGrid.Children.Add(sale_returnLabel, 4, 0);
					itemGrid.Children.Add(closingLabel, 5, 0);
					// The captioned quantities go down column 6 in rows 2 to 6, beside the second
					// name, code, group and subgroup block.
					itemGrid.Children.Add(openingtLabel, 6, 2);
					itemGrid.Children.Add(consigntLabel, 6, 3);
					itemGrid.Children.Add(saletLabel, 6, 4);
					itemGrid.Children.Add(sale_returntLabel, 6, 5);
					itemGrid.Children.Add(closingtLabel, 6, 6);

					// Stacked under the grid with zero spacing, so each row ends in its own
					// divider.
					var separatorLine = new BoxView
					{
						Style = (Style)Application.Current.Resources["SeparatorLine"]
					};

					var itemLayout = new StackLayout
					{
						Padding = 0,
						Spacing = 0,
						Children = { itemGrid, separatorLine }
					};

					return itemLayout;
				})
			};
			// The path is resolved against the page's BindingContext, which must expose
			// SaleConsignLedgerList. Each element becomes the BindingContext of one template view.
			collectionView.SetBinding(ItemsView.ItemsSourceProperty, "SaleConsignLedgerList");
			// With SelectionMode.Single, each tap raises this handler with at most one selected
			// entry.
			collectionView.SelectionChanged += ConsignmentCollectionView_SelectionChanged;
			var refreshView = new RefreshView
			{
				Content = collectionView
			};
			// A pull gesture runs LoadItemsCommand from the page's BindingContext.
			refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
			// OneWay lets the view model start and stop the spinner, but this binding never writes
			// the view's refresh state back to IsRefreshing.
			refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);

			// The list goes inside the RefreshView, and that wrapper is what is added to
			// bodyLayout.
			bodyLayout.Children.Add(refreshView);
		}
	}
}
