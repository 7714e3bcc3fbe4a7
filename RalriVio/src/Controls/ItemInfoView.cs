/*
 * Shows the fields of a Models.Item as a wrapping set of small title-over-value tiles. Setting
 * Item, in code or through a binding, calls InitializeItemInfoDataToView. That method clears the
 * tiles and rebuilds them from the new item in a fixed order, skipping each field that is null or
 * whitespace. The FlexLayout created in the constructor is the only container the rebuild touches,
 * so it must exist before Item changes.
 */
using RalriVio.Globals;
using RalriVio.Resources;
using System;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class ItemInfoView : StackLayout
    {
        /// <summary>
        /// Holds every tile; it is created once in InitializeUI and emptied on each rebuild.
        /// </summary>
        FlexLayout flexLayout;

        /// <summary>
        /// Any change of value, including a change to null, rebuilds the view. Setting the same
        /// item again raises no change, so the tiles stay as they are.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(
                propertyName: "Item",
                returnType: typeof(Models.Item),
                declaringType: typeof(ItemInfoView),
                defaultValue: default(Models.Item),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var itemView = bindable as ItemInfoView;
                    if (itemView != null)
                    {
                        itemView.InitializeItemInfoDataToView();
                    }
                });

        public Models.Item Item
        {
            get { return (Models.Item)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        public ItemInfoView()
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            flexLayout = new FlexLayout()
            {
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start,
                AlignItems = FlexAlignItems.Start
            };
            Children.Add(flexLayout);
        }

        /// <summary>
        /// Builds one tile: a gray title label above a bold value label, both wrapping by
        /// character, in a stack with a width request of 150.
        /// </summary>
        StackLayout InitializeChildUI(string title, string value)
        {
            Label titleLabel = new Label()
            {
                Text = title,
                Style = (Style)Application.Current.Resources["TextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.CharacterWrap,
                TextColor = Color.Gray
            };

            Label valueLabel = new Label()
            {
                Text = value,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.CharacterWrap
            };

            StackLayout stackLayout = new StackLayout() { Spacing = 0, Padding = 0, Margin = 0, WidthRequest = 150, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Start };
            stackLayout.Children.Add(titleLabel);
            stackLayout.Children.Add(valueLabel);

            return stackLayout;
        }

        void InitializeItemInfoDataToView()
        {
            // Clearing first means a null item leaves the view empty, and a new item never keeps
            // tiles from the previous one.
            flexLayout.Children.Clear();

            if (Item == null)
                return;

            if (!string.IsNullOrWhiteSpace(Item.item_name))
                flexLayout.Children.Add(InitializeChildUI(AppResources.ItemName, Item.item_name));

            // item_code is shown under the Barcode title, while barcode is shown under
            // ProductBarcode.
            if (!string.IsNullOrWhiteSpace(Item.item_code))
                flexLayout.Children.Add(InitializeChildUI(AppResources.Barcode, Item.item_code));

            if (!string.IsNullOrWhiteSpace(Item.barcode))
                flexLayout.Children.Add(InitializeChildUI(AppResources.ProductBarcode, Item.barcode));

            if (!string.IsNullOrWhiteSpace(Item.brand))
                flexLayout.Children.Add(InitializeChildUI(AppResources.Brand, Item.brand));

            if (!string.IsNullOrWhiteSpace(Item.unit))
                flexLayout.Children.Add(InitializeChildUI(AppResources.Unit, Item.unit));

            // item_type is cast to the Variables.ItemType enum and its description is used; the
            // tile is skipped when that description is blank.
            var itemTypeDesc = ((Variables.ItemType)Item.item_type).GetDescription();
            if (!string.IsNullOrWhiteSpace(itemTypeDesc))
                flexLayout.Children.Add(InitializeChildUI(AppResources.Type, itemTypeDesc));

            if (!string.IsNullOrWhiteSpace(Item.category))
                flexLayout.Children.Add(InitializeChildUI(AppResources.Category, Item.category));

            // The null-conditional skips the tile when item_group itself is null. The member
            // access on the next line therefore runs only once group_name is known to be
            // non-blank.
            if (!string.IsNullOrWhiteSpace(Item.item_group?.group_name))
                flexLayout.Children.Add(InitializeChildUI(AppResources.Group, Item.item_group.group_name));

            if (!string.IsNullOrWhiteSpace(Item.item_subgroup?.subgroupname))
                flexLayout.Children.Add(InitializeChildUI(AppResources.SubGroup, Item.item_subgroup.subgroupname));

            if (!string.IsNullOrWhiteSpace(Item.color))
                flexLayout.Children.Add(InitializeChildUI(AppResources.Color, Item.color));

            if (!string.IsNullOrWhiteSpace(Item.size))
                flexLayout.Children.Add(InitializeChildUI(AppResources.Size, Item.size));

            if (!string.IsNullOrWhiteSpace(Item.country))
                flexLayout.Children.Add(InitializeChildUI(AppResources.CountryOfOrigin, Item.country));

            // A minimum order is shown only when it is above 1, formatted with the quantity format
            // from Options: mo = 1 gives no tile, while mo = 5 gives one.
            if (Item.mo > 1)
                flexLayout.Children.Add(InitializeChildUI(AppResources.MinimumOrder, string.Format(Options.options.QtDecFormat, Item.mo)));
        }
    }
}
