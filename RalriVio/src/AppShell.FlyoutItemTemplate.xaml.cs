/*
 * Builds, in code, the view for one shell flyout item: a two-column Grid with an icon on the left
 * and, on the right, a vertical stack holding a title and a round red badge. Sizes, spacing and
 * fonts vary by runtime platform. Every visible value comes from bindings, so the item's binding
 * context must supply Route, FlyoutIcon, Title, IsShowBadge and BadgeCount. Taps go to the owning
 * shell's handler through root, so root must be assigned before LoadDataTemplate is called.
 */
using Xamarin.Forms;

namespace RalriVio
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        private sealed partial class FlyoutItemTemplate
        {
            /// <summary>
            /// Dereferenced when the tap handler is subscribed, so a null root makes
            /// LoadDataTemplate throw NullReferenceException.
            /// </summary>
            internal AppShell root;

            /// <summary>
            /// Creates a fresh Grid and children on every call, so no two flyout items share view
            /// instances.
            /// </summary>
            internal object LoadDataTemplate()
            {
                string platform = Device.RuntimePlatform;

                var layout = new Grid { StyleId = "FlyoutItemLayout" };
                // Only Android gets a fixed 50-unit row height; other platforms size the item from
                // its content.
                if (platform == Device.Android)
                    layout.HeightRequest = 50;
                if (platform == Device.UWP)
                {
                    layout.ColumnSpacing = 0;
                    layout.RowSpacing = 0;
                }

                // Selected paints the background green; Normal has no setters, so going back to
                // Normal removes that setter and the default background returns.
                var selectedState = new VisualState { Name = "Selected" };
                selectedState.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.FromHex("#aff08f")
                });
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                commonStates.States.Add(new VisualState { Name = "Normal" });
                commonStates.States.Add(selectedState);
                VisualStateManager.SetVisualStateGroups(layout, new VisualStateGroupList { commonStates });

                // Android uses 54 units, iOS 50 and UWP Auto; any other platform keeps Star, which
                // splits the width evenly with the title column.
                GridLength iconColumnWidth = GridLength.Star;
                if (platform == Device.Android)
                    iconColumnWidth = new GridLength(54);
                else if (platform == Device.iOS)
                    iconColumnWidth = new GridLength(50);
                else if (platform == Device.UWP)
                    iconColumnWidth = GridLength.Auto;
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = iconColumnWidth });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var tap = new TapGestureRecognizer();
                // The tapped item's Route becomes the command parameter, which the Tapped handler
                // reads from its event arguments.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Route");
                tap.Tapped += root.TapGestureRecognizer_Tapped;
                layout.GestureRecognizers.Add(tap);

                // No column is set, so the icon sits in column 0.
                var icon = new Image
                {
                    StyleId = "FlyoutItemImage",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = platform == Device.UWP ? LayoutOptions.Start : LayoutOptions.Center
                };
                icon.SetBinding(Image.SourceProperty, "FlyoutIcon");
                // Square icon sizes are 24 on Android, 22 on iOS and 16 on UWP; other platforms
                // request no size.
                if (platform == Device.Android)
                {
                    icon.HeightRequest = 24;
                    icon.WidthRequest = 24;
                }
                else if (platform == Device.iOS)
                {
                    icon.HeightRequest = 22;
                    icon.WidthRequest = 22;
                }
                else if (platform == Device.UWP)
                {
                    icon.HeightRequest = 16;
                    icon.WidthRequest = 16;
                }
                layout.Children.Add(icon);

                var textStack = new StackLayout { Orientation = StackOrientation.Vertical };
                // Puts the title and badge in the second column, stacked vertically with the title
                // first.
                Grid.SetColumn(textStack, 1);

                var title = new Label
                {
                    StyleId = "FlyoutItemLabel",
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                title.SetBinding(Label.TextProperty, "Title");
                if (platform == Device.Android)
                {
                    title.FontSize = 14;
                    title.Margin = new Thickness(10, 0, 0, 0);
                    title.FontFamily = "sans-serif-medium";
                }
                else if (platform == Device.iOS)
                {
                    // iOS takes the platform's named Small size instead of a fixed number.
                    title.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    title.FontAttributes = FontAttributes.Bold;
                }
                else if (platform == Device.UWP)
                {
                    title.HorizontalOptions = LayoutOptions.Start;
                    title.HorizontalTextAlignment = TextAlignment.Start;
                }
                textStack.Children.Add(title);

                // A 30x30 frame with CornerRadius 15 (half the side) draws as a circle; the
                // 15-unit left margin indents it under the title.
                var badge = new Frame
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    CornerRadius = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    Margin = new Thickness(15, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#eb2f2f")
                };
                // When IsShowBadge is false the frame is hidden and the stack gives it no space.
                badge.SetBinding(VisualElement.IsVisibleProperty, "IsShowBadge");

                var badgeCount = new Label
                {
                    Padding = new Thickness(0, 5, 0, 0),
                    FontSize = 15,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                badgeCount.SetBinding(Label.TextProperty, "BadgeCount");
                badge.Content = badgeCount;
                textStack.Children.Add(badge);

                layout.Children.Add(textStack);
                return layout;
            }
        }
    }
}
