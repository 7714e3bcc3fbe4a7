// Stand-in for Xamarin.CommunityToolkit's Expander view (package Xamarin.CommunityToolkit, not served):
// a header that toggles IsExpanded when tapped, and a content shown only while expanded.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
                propertyChanged: (b, o, n) => ((Expander)b).ShowContent());

        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).headerHost.Content = (View)n);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).contentHost.Content = (View)n);

        private readonly ContentView headerHost = new ContentView();
        private readonly ContentView contentHost = new ContentView { IsVisible = false };

        public Expander()
        {
            Spacing = 0;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => IsExpanded = !IsExpanded;
            headerHost.GestureRecognizers.Add(tap);
            Children.Add(headerHost);
            Children.Add(contentHost);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private void ShowContent()
        {
            // Shows or hides the content at once, unlike the toolkit's Expander, which can animate
            // the change.
            contentHost.IsVisible = IsExpanded;
        }
    }
}
