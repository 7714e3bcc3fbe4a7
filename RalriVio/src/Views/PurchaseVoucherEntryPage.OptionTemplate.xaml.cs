/*
 * Builds the row template for the option value list: a horizontal row with a check box bound to
 * IsSelected and a wrapping label bound to ovalue, whose tap runs LabelTappedCommand.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        private DataTemplate CreateOptionValueTemplate()
        {
            // The factory runs for each row that is created, so every row gets its own controls
            // and tap recognizer.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5d,
                    Padding = new Thickness(0d),
                    WidthRequest = 200d
                };

                var checkBox = new CheckBox();
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                layout.Children.Add(checkBox);

                var label = new Label();
                label.SetBinding(Label.TextProperty, "ovalue");

                object style;
                // Page resources are searched first, then application resources; if neither has
                // TextStyle, the label keeps its default style.
                if (!Resources.TryGetValue("TextStyle", out style) && Application.Current != null)
                    Application.Current.Resources.TryGetValue("TextStyle", out style);
                label.Style = style as Style;

                label.Padding = new Thickness(0d, 3d, 0d, 0d);
                label.VerticalTextAlignment = TextAlignment.Center;
                label.LineBreakMode = LineBreakMode.CharacterWrap;

                var tap = new TapGestureRecognizer();
                // The command is taken from flOptionValue's BindingContext because the row's own
                // context is the option item, which "." passes as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LabelTappedCommand", source: flOptionValue));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                label.GestureRecognizers.Add(tap);

                layout.Children.Add(label);
                return layout;
            });
        }
    }
}
