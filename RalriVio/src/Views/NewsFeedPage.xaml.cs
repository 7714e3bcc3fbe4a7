/*
 * Builds a news feed web address from the session data in the shared Variables globals and exposes
 * it as a bindable property, with the page as its own binding context. The address is built at
 * construction and rebuilt on appearing only while the global refresh flag is set.
 */
using RalriVio.Globals;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsFeedPage : ContentPage
    {
        private string webUrl;

        public string WebUrl
        {
            get => webUrl;
            set
            {
                webUrl = value;

                // Change notification lets bound XAML controls pick up the new address.
                OnPropertyChanged(nameof(WebUrl));
            }
        }

        public NewsFeedPage()
        {
            InitializeComponent();

            AssignWebUrl();

            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Variables.IsShouldRefreshWebUrl)
            {
                AssignWebUrl();

                // Cleared so later appearances keep the current address until the flag is set
                // again.
                Variables.IsShouldRefreshWebUrl = false;
            }
        }

        private void AssignWebUrl()
        {
            // If any value is null, WebUrl keeps its previous value, which is null on first
            // construction.
            if (Variables.CurrentUser != null && Variables.AppId != null && Variables.CurrentChatResponseResult != null)
            {
                // The base comes from RALRIVIO_NEWSFEED_URL, with a built-in default, and each
                // query value is URL-encoded.
                WebUrl = $"{System.Environment.GetEnvironmentVariable("RALRIVIO_NEWSFEED_URL") ?? "https://newsfeed.example"}?appId={HttpUtility.UrlEncode(Variables.AppId)}&id={HttpUtility.UrlEncode(Variables.CurrentUser.rowid.ToString())}" +
                        $"&token={HttpUtility.UrlEncode(Variables.CurrentUserInfo.token)}&refreshtoken={HttpUtility.UrlEncode(Variables.CurrentUserInfo.refresh_token)}&type={HttpUtility.UrlEncode("mobile")}";
            }
        }
    }
}
