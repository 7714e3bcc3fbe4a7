/*
 * Builds, in code, the item templates for two lists on the task entry page, plus a helper that
 * finds a named style for them. Each template factory runs once per displayed item. So every
 * generated row binds to that item's own properties and subscribes the page's event handlers
 * separately. FindStyle gives the label its text style, searching page resources before
 * application resources.
 */
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class TaskInfoEntryPage : ContentPage
    {
        private DataTemplate CreateOptionValueTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5d,
                    Padding = new Thickness(0d)
                };
                // The subscription is made inside the factory, so each created row gets its own.
                layout.SizeChanged += StackLayout_SizeChanged;

                var checkBox = new CheckBox();
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
                layout.Children.Add(checkBox);

                var label = new Label
                {
                    Padding = new Thickness(0d, 3d, 0d, 0d),
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                label.SetBinding(Label.TextProperty, new Binding("ovalue"));
                // The style is applied only when found; otherwise the label keeps its default
                // look.
                var textStyle = FindStyle("TextStyle");
                if (textStyle != null)
                    label.Style = textStyle;

                var tapGesture = new TapGestureRecognizer();
                // The label's binding context is the item, so the command is read from
                // flOptionValue's BindingContext instead; the "." parameter binding passes the
                // tapped item itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LabelTappedCommand", source: flOptionValue));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                label.GestureRecognizers.Add(tapGesture);
                layout.Children.Add(label);

                return layout;
            });
        }

        private DataTemplate CreateStatusTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    WidthRequest = 150d,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5d,
                    Padding = new Thickness(0d)
                };

                var radioButton = new RadioButton
                {
                    FontSize = 14d
                };
                radioButton.SetBinding(RadioButton.ValueProperty, new Binding("id"));
                radioButton.SetBinding(RadioButton.ContentProperty, new Binding("name"));
                radioButton.SetBinding(RadioButton.IsCheckedProperty, new Binding("isselected"));
                // Every status row raises this same page handler.
                radioButton.CheckedChanged += RadioButton_CheckedChanged;
                layout.Children.Add(radioButton);

                return layout;
            });
        }

        private Style FindStyle(string key)
        {
            // Page resources are checked first, so a page style wins over an application style
            // with the same key; a non-Style value under the key is passed over.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue) && pageValue is Style pageStyle)
                return pageStyle;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is Style appStyle)
                return appStyle;
            // Null when neither dictionary holds a Style under the key.
            return null;
        }
    }
}
