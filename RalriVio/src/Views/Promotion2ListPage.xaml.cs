using System.Linq;
using Xamarin.Forms;

namespace RalriVio.Views
{
[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
public partial class Promotion2ListPage : global::Xamarin.Forms.ContentPage {
private RalriVio.ViewModels.Promotion2ListViewModel viewModel;
private global::Xamarin.Forms.CollectionView collectionView;
private bool IsTappedListView;
	ColumnDefinition cold = new ColumnDefinition{};
	ColumnDefinition multi_cold = new ColumnDefinition{};
	ColumnDefinition active_cold = new ColumnDefinition{};
	RowDefinition rowd = new RowDefinition{Height=35};
	RowDefinition promo_rowd = new RowDefinition{Height=35};
	
	public Promotion2ListPage()
	{
		InitializeComponent ();
		
		InitializeHeader();
		InitializeBody();

		this.BindingContext = viewModel = new RalriVio.ViewModels.Promotion2ListViewModel();
	}

	protected override void OnAppearing()
    {
      base.OnAppearing();
      if (viewModel.DataList.Count < 1 || RalriVio.Globals.ShouldRefresh.IsShouldRefreshPromotion2)
      {
        viewModel.LoadItemsCommand.Execute(null);
        RalriVio.Globals.ShouldRefresh.IsShouldRefreshPromotion2 = false;
      }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
      base.OnSizeAllocated(width, height);
      if(RalriVio.Globals.Variables.isPhone)
      {
        promo_rowd.Height = 0;
        rowd.Height = GridLength.Auto;
        cold.Width=active_cold.Width = 0;
        multi_cold.Width = new GridLength(1,GridUnitType.Star);
        this.viewModel.IsVisibleTabletLabel = false;
        this.viewModel.IsVisibleMobileLabel = true;
      }
      else{
        rowd.Height = 0;
        promo_rowd.Height = GridLength.Auto;
        multi_cold.Width = 0;
        cold.Width = new GridLength(1,GridUnitType.Star);
        active_cold.Width = 100;
        this.viewModel.IsVisibleTabletLabel = true;
        this.viewModel.IsVisibleMobileLabel = false ;

      }
    }

	private void InitializeHeader()
	{
      var lbl = new Label { Text = RalriVio.Resources.AppResources.Promotion, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
      var lbl2 = new Label { Text = RalriVio.Resources.AppResources.From,  Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
      lbl2.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
      var lbl3 = new Label { Text = RalriVio.Resources.AppResources.To,  Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
      lbl3.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
      var lbl4 = new Label { Text = RalriVio.Resources.AppResources.From +"/" + RalriVio.Resources.AppResources.To,  Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
      lbl4.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");
      var lbl5 = new Label { Text = RalriVio.Resources.AppResources.Active,  Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
      lbl5.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
  	  var grid = new Grid{ Padding = new Thickness(10, 10, 10,5), ColumnSpacing = 5, RowSpacing= 0 };
	  grid.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto});
	  grid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
	  grid.ColumnDefinitions.Add(cold);
	  grid.ColumnDefinitions.Add(cold);
	  grid.ColumnDefinitions.Add(multi_cold);
	  grid.ColumnDefinitions.Add(active_cold);

	  grid.Children.Add(lbl,0,0);
	  grid.Children.Add(lbl2,1,0);
	  grid.Children.Add(lbl3,2,0);
	  grid.Children.Add(lbl4,3,0);
	  grid.Children.Add(lbl5,4,0);

      Frame frame = new Frame{ Style = (Style)Application.Current.Resources["HFrame"], Content = grid };
      headerLayout.Children.Add(frame);
	}

	private void InitializeBody()
	{
      collectionView = new CollectionView
      {
        SelectionMode = SelectionMode.Single,
        ItemTemplate = new DataTemplate(() =>
        {
          Label _shopLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
          _shopLabel.SetBinding(Label.TextProperty, "name");

          Label _promoFromLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
          _promoFromLabel.SetBinding(Label.TextProperty, "active_from",stringFormat: RalriVio.Globals.Variables.DateTimeFormat);
          Label promoToLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
          promoToLabel.SetBinding(Label.TextProperty, "active_to",stringFormat: RalriVio.Globals.Variables.DateTimeFormat);
          promoToLabel.SetBinding(Label.IsVisibleProperty, new Binding
          {
            Source = collectionView,
            Path = "BindingContext.IsVisibleTabletLabel"
          });

          Label _promoToMobileLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
          _promoToMobileLabel.SetBinding(Label.TextProperty, "active_to",stringFormat: RalriVio.Globals.Variables.DateTimeFormat);
          _promoToMobileLabel.SetBinding(Label.IsVisibleProperty, new Binding
          {
            Source = collectionView,
            Path = "BindingContext.IsVisibleMobileLabel"
          });


          Image _promoIsActive = new Image { HorizontalOptions = LayoutOptions.Start, WidthRequest = 50, HeightRequest = 50 };
          _promoIsActive.SetBinding(Image.SourceProperty, "active",converter: new RalriVio.Converters.ImageConverter());
          _promoIsActive.SetBinding(Label.IsVisibleProperty, new Binding
          {
            Source = collectionView,
            Path = "BindingContext.IsVisibleTabletLabel"
          });

          var datestack = new StackLayout { Padding = 0 };
          datestack.Children.Add(_promoIsActive);
          Grid promoGrid = new Grid { Padding = new Thickness(10, 5, 10, 5), ColumnSpacing = 5, RowSpacing = 0};
          promoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
          promoGrid.RowDefinitions.Add(rowd);
          promoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
          promoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
          promoGrid.ColumnDefinitions.Add(cold);
          promoGrid.ColumnDefinitions.Add(active_cold);

	  		promoGrid.Children.Add(_shopLabel,0,0);
	  		promoGrid.Children.Add(_promoFromLabel,1,0);
	  		promoGrid.Children.Add(_promoToMobileLabel,1,1);
	  		promoGrid.Children.Add(promoToLabel,2,0);
	  		Grid.SetRowSpan(promoToLabel,2);
	  		promoGrid.Children.Add(_promoIsActive,3,0);
	  		Grid.SetRowSpan(_promoIsActive,2);

          BoxView boxView = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

          var my_layout = new StackLayout { Padding = 0 , Spacing=0};
          my_layout.Children.Add(promoGrid);
          my_layout.Children.Add(boxView);
          return my_layout;
        })
      };

      collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
      collectionView.SelectionChanged += CollectionView_SelectionChanged;
      var refreshView = new RefreshView();

      refreshView.Content = collectionView;
      refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
      refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
      bodyLayout.Children.Add(refreshView);
	}
	
	private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
	{
		if((null == args.CurrentSelection) || args.CurrentSelection.Count()< 1)
		{
			return;
		}
		
		var item = args.CurrentSelection.First() as RalriVio.Models.Promotion2;
		if(null == item)
		{
			return;
		}
		
		if(IsTappedListView)
		{
			return;
		}
		IsTappedListView = true;

		await Shell.Current.GoToAsync($"{nameof(RalriVio.Views.Promotion2DetailPage)}?Promotion2Id={item.promotion2id}");
		
		this.collectionView.SelectedItem = null;
		IsTappedListView = false;
	}
}
}
